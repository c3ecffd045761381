-- The update server's table (MariaDB): one row per published version of the voter database.
CREATE TABLE IF NOT EXISTS tbl_yadistatus (
  appid VARCHAR(50) NOT NULL,
  ward VARCHAR(50) NOT NULL,
  apptype VARCHAR(20) NOT NULL,
  status INT NOT NULL,
  url VARCHAR(500) NOT NULL
);
