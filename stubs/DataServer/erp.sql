-- Schema and seed of the data server stand-in: a small demo company. Column types carry SQL
-- Server names so that Mono.Data.Sqlite fills DataSets with the .NET types the handler casts to.
CREATE TABLE SYS_TableID (TableName NVARCHAR(100) PRIMARY KEY, LastID INT);

CREATE TABLE FOT_User (UserID INT PRIMARY KEY, UserCode NVARCHAR(50), UserName NVARCHAR(50), Password NVARCHAR(50),
    APPUserPhone NVARCHAR(20), IsDeleted BIT, IsLocked BIT, IsSys BIT);
INSERT INTO FOT_User VALUES (1, 'admin', '店长', '123', '13800000000', 0, 0, 0);
INSERT INTO FOT_User VALUES (2, 'locked', '停用员工', '123', '13800000009', 0, 1, 0);
INSERT INTO FOT_User VALUES (3, 'clerk', '收银员', '123', '13800000003', 0, 0, 0);

CREATE TABLE FOT_Location (LocID INT PRIMARY KEY, LocTypeID INT, LocCode NVARCHAR(20), LocName NVARCHAR(50), ShortName NVARCHAR(50), OrgID INT);
INSERT INTO FOT_Location VALUES (1, 1, '001', '总部', '总部', 1);
INSERT INTO FOT_Location VALUES (2, 2, '002', '一号店', '一店', 1);

CREATE TABLE FOR_LocationUser (UserID INT, LocID INT);
INSERT INTO FOR_LocationUser VALUES (1, 1), (1, 2), (2, 1), (3, 2);

CREATE TABLE FOT_Storage (StoID INT PRIMARY KEY, StoCode NVARCHAR(20), StoName NVARCHAR(50), LocID INT);
INSERT INTO FOT_Storage VALUES (1, 'S01', '总仓', 1), (2, 'S02', '一号店仓', 2);

CREATE TABLE FOT_Function (FuncID INT PRIMARY KEY, FuncCode NVARCHAR(50), FuncName NVARCHAR(50), FuncGrade INT, ParentId INT);
INSERT INTO FOT_Function VALUES (1, 'F1', '系统', 1, 0);
INSERT INTO FOT_Function VALUES (100010, 'F100010', '零售管理', 2, 1);
INSERT INTO FOT_Function VALUES (100011, 'F100011', '零售单', 3, 100010);
INSERT INTO FOT_Function VALUES (100012, 'F100012', '零售退货单', 3, 100010);
INSERT INTO FOT_Function VALUES (100020, 'F100020', '库存管理', 2, 1);
INSERT INTO FOT_Function VALUES (100021, 'F100021', '库存盘点', 3, 100020);
INSERT INTO FOT_Function VALUES (100030, 'F100030', '采购管理', 2, 1);

CREATE TABLE FOT_Role (RoleID INT PRIMARY KEY, RoleName NVARCHAR(50));
INSERT INTO FOT_Role VALUES (1, '店长');
CREATE TABLE FOR_UserRole (UserID INT, RoleID INT);
INSERT INTO FOR_UserRole VALUES (1, 1);
CREATE TABLE FOR_RoleFunction (RoleID INT, FuncID INT);
INSERT INTO FOR_RoleFunction VALUES (1, 100010), (1, 100011), (1, 100012);
CREATE TABLE FOR_UserFunction (UserID INT, FuncID INT);
INSERT INTO FOR_UserFunction VALUES (1, 100020), (1, 100021);

CREATE TABLE FOD_Parameter (ParaID INT, LocID INT, ParaName NVARCHAR(50), ParaValue NVARCHAR(50), IsUse BIT);
INSERT INTO FOD_Parameter VALUES (1, 2, 'AllowNegativeStock', '0', 1), (2, 2, 'RoundAmount', '1', 0), (3, 1, 'AllowNegativeStock', '1', 1);
