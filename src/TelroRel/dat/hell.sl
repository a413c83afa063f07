hell01.dat,thumb_default.png
