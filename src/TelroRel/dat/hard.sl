hard01.dat,thumb_default.png
hard02.dat,thumb_default.png
