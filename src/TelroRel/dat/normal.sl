normal01.dat,thumb_default.png
normal02.dat,thumb_default.png
normal03.dat,thumb_default.png
