#!/bin/sh
# Chats are private: a document for the messaging app, marked private.
printf 'Chats\nmessages://\nprivate\n'
