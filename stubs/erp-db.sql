-- Stand-in for the ERP's SQL Server database: the Ice tables that the BAQs probe reads, for MariaDB in --sql-mode=MSSQL.
CREATE DATABASE IF NOT EXISTS Ice;
CREATE OR REPLACE TABLE Ice.QueryHdr (Company VARCHAR(8), QueryID VARCHAR(64), SystemFlag BOOLEAN, AuthorID VARCHAR(64), Description TEXT, IsShared BOOLEAN, IsGlobal BOOLEAN, Updatable BOOLEAN, ExtQuery BOOLEAN, DisplayPhrase TEXT);
CREATE OR REPLACE TABLE Ice.QueryTable (Company VARCHAR(8), QueryID VARCHAR(64), SystemFlag BOOLEAN, DBTableName VARCHAR(128));
CREATE OR REPLACE TABLE Ice.QueryField (Company VARCHAR(8), QueryID VARCHAR(64), SystemFlag BOOLEAN, IsCalculated BOOLEAN);
INSERT INTO Ice.QueryHdr VALUES
	('EPIC06', 'OpenOrders', 0, 'manager', 'Open orders', 1, 0, 0, 0, 'for each OrderHed no-lock'),
	('EPIC06', 'zSystemUsers', 1, 'system', 'System BAQ', 0, 1, 0, 0, 'for each UserFile no-lock');
INSERT INTO Ice.QueryTable VALUES ('EPIC06', 'OpenOrders', 0, 'Erp.OrderHed'), ('EPIC06', 'OpenOrders', 0, 'Ice.LicUser'), ('EPIC06', 'zSystemUsers', 1, 'Erp.UserFile');
INSERT INTO Ice.QueryField VALUES ('EPIC06', 'OpenOrders', 0, 1), ('EPIC06', 'OpenOrders', 0, 0);
CREATE USER IF NOT EXISTS erp@localhost IDENTIFIED BY 'erp';
GRANT ALL ON Ice.* TO erp@localhost;
