-- The system database (MariaDB): the tables, the stored procedures that the data classes call by
-- name with the parameters they send, and the system parameter rows that the library reads.
-- Load it into an empty database; db/setup.sh does that.

CREATE TABLE SystemParameter (
  SystemParameterID INT NOT NULL PRIMARY KEY,
  Component VARCHAR(50) NOT NULL,
  Name VARCHAR(100) NOT NULL,
  Value VARCHAR(250) NOT NULL,
  DataType VARCHAR(50) NOT NULL,
  Description VARCHAR(250) NOT NULL,
  RowVersion BINARY(8) NOT NULL
);

CREATE TABLE SystemCacheControl (
  CSLABusinessObjectName VARCHAR(250) NOT NULL PRIMARY KEY,
  DisplayName VARCHAR(100) NOT NULL,
  UserCacheIndicator TINYINT(1) NOT NULL,
  ActiveIndicator TINYINT(1) NOT NULL,
  Description VARCHAR(250) NOT NULL,
  RowVersion BINARY(8) NOT NULL
);

-- A new 8-byte row version, rising with each call.
CREATE FUNCTION fNewRowVersion() RETURNS BINARY(8) NOT DETERMINISTIC NO SQL
  RETURN UNHEX(LPAD(HEX(UUID_SHORT()), 16, '0'));

INSERT INTO SystemParameter VALUES
  (500, 'Caching', 'CachingEnabled', 'False', 'Boolean', 'Caching on (True) or off (False)', fNewRowVersion()),
  (501, 'Caching', 'LastClearDate', '', 'Date', 'Date the cache was last cleared', fNewRowVersion()),
  (502, 'Caching', 'LastLoadDate', '', 'Date', 'Date the cache was last loaded', fNewRowVersion()),
  (520, 'Web', 'DefaultPageSize', '20', 'Integer', 'Default page size of web grids', fNewRowVersion()),
  (530, 'Caching', 'MaximumCacheSizeInMb', '256', 'Integer', 'Maximum cache size in MB', fNewRowVersion()),
  (531, 'Caching', 'MaximumCachePercentageOfTotalMemory', '25', 'Integer', 'Maximum cache size as a percentage of total memory', fNewRowVersion()),
  (532, 'Caching', 'UsedMemoryThreshold', '80', 'Integer', 'Used memory percentage above which the cache stops growing', fNewRowVersion());

-- Parameters shadow columns of the same name, so columns are qualified by their table alias.
DELIMITER //

CREATE PROCEDURE pSystemParameterRead(IN SystemParameterID INT, IN UserName VARCHAR(100))
BEGIN
  SELECT p.SystemParameterID, p.Component, p.Name, p.Value, p.DataType, p.Description, p.RowVersion
  FROM SystemParameter p WHERE p.SystemParameterID = SystemParameterID;
END //

CREATE PROCEDURE pSystemParameterUpdate(IN SystemParameterID INT, IN Value VARCHAR(250),
  IN UserName VARCHAR(100), INOUT RowVersion BINARY(8))
BEGIN
  SET RowVersion = fNewRowVersion();
  UPDATE SystemParameter p SET p.Value = Value, p.RowVersion = RowVersion
  WHERE p.SystemParameterID = SystemParameterID;
END //

CREATE PROCEDURE pSystemCacheControlRead(IN CSLABusinessObjectName VARCHAR(250), IN UserName VARCHAR(100))
BEGIN
  SELECT c.CSLABusinessObjectName, c.DisplayName, c.UserCacheIndicator, c.ActiveIndicator, c.Description, c.RowVersion
  FROM SystemCacheControl c WHERE c.CSLABusinessObjectName = CSLABusinessObjectName;
END //

CREATE PROCEDURE pSystemCacheControlReadAll(IN UserName VARCHAR(100))
BEGIN
  SELECT c.CSLABusinessObjectName, c.DisplayName, c.UserCacheIndicator, c.ActiveIndicator, c.Description, c.RowVersion
  FROM SystemCacheControl c ORDER BY c.CSLABusinessObjectName;
END //

CREATE PROCEDURE pSystemCacheControlInsert(IN CSLABusinessObjectName VARCHAR(250), IN DisplayName VARCHAR(100),
  IN UserCacheIndicator TINYINT(1), IN ActiveIndicator TINYINT(1), IN Description VARCHAR(250),
  IN UserName VARCHAR(100), OUT RowVersion BINARY(8))
BEGIN
  SET RowVersion = fNewRowVersion();
  INSERT INTO SystemCacheControl (CSLABusinessObjectName, DisplayName, UserCacheIndicator, ActiveIndicator, Description, RowVersion)
  VALUES (CSLABusinessObjectName, DisplayName, UserCacheIndicator, ActiveIndicator, Description, RowVersion);
END //

CREATE PROCEDURE pSystemCacheControlUpdate(IN CSLABusinessObjectName VARCHAR(250), IN DisplayName VARCHAR(100),
  IN UserCacheIndicator TINYINT(1), IN ActiveIndicator TINYINT(1), IN Description VARCHAR(250),
  IN UserName VARCHAR(100), INOUT RowVersion BINARY(8))
BEGIN
  SET RowVersion = fNewRowVersion();
  UPDATE SystemCacheControl c SET c.DisplayName = DisplayName, c.UserCacheIndicator = UserCacheIndicator,
    c.ActiveIndicator = ActiveIndicator, c.Description = Description, c.RowVersion = RowVersion
  WHERE c.CSLABusinessObjectName = CSLABusinessObjectName;
END //

CREATE PROCEDURE pSystemCacheControlDelete(IN CSLABusinessObjectName VARCHAR(250), IN UserName VARCHAR(100),
  IN RowVersion BINARY(8))
BEGIN
  DELETE c FROM SystemCacheControl c WHERE c.CSLABusinessObjectName = CSLABusinessObjectName;
END //

DELIMITER ;
