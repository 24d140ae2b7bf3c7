#!/usr/bin/env python3
"""Makes a SQLite database file from a SQL script: make_database.py SCRIPT.sql OUT.db"""
import os, sqlite3, sys

script, out = sys.argv[1:3]
if os.path.exists(out):
    os.remove(out)
with sqlite3.connect(out) as db:
    db.executescript(open(script, encoding='utf-8').read())
