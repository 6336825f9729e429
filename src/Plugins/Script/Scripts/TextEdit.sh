#!/bin/sh
# The text editor's document: the file last changed in the working directory (name, then path).
f=$(ls -tp | grep -v / | head -n 1)
[ -n "$f" ] && printf '%s\n%s\n' "$f" "$PWD/$f"
