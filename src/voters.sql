-- The voter database (System.UI.dll, an SQLite file): the tables and columns that Updator reads
-- and writes when it carries the user's data from the old database into the new one.
CREATE TABLE tbl_karykarta (
  _id INTEGER PRIMARY KEY,
  kname TEXT,
  kmob TEXT
);
CREATE TABLE tbl_area (
  aid INTEGER PRIMARY KEY,
  aname TEXT,
  aenglish TEXT
);
CREATE TABLE tbl_voters (
  _id INTEGER PRIMARY KEY,
  voterno TEXT,
  vcard TEXT,
  baselaid INTEGER,
  basepartid INTEGER,
  baseserial INTEGER,
  mobile TEXT DEFAULT '',
  newaddr TEXT,
  birthdate TEXT,
  aniversary TEXT,
  color TEXT,
  jid INTEGER,
  rid INTEGER,
  aid INTEGER,
  kid INTEGER,
  native TEXT,
  mobileID TEXT
);
