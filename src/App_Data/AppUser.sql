-- AppUser database: the handler's own registry of app users.
CREATE TABLE IF NOT EXISTS AppUser (
    id INTEGER PRIMARY KEY AUTOINCREMENT,
    Moblie NVARCHAR(20),
    UserCode NVARCHAR(50),
    UserPwd NVARCHAR(50),
    ServerIP NVARCHAR(50),
    DatabaseName NVARCHAR(50)
);
CREATE TABLE IF NOT EXISTS App_FuncUser (
    UserID INT,
    FuncID INT,
    FuncCode NVARCHAR(50),
    FuncName NVARCHAR(50),
    ParentID INT,
    TypeID NVARCHAR(10),
    ShowOrder INT,
    Quick_Entry BIT,
    Common BIT,
    Enabled BIT,
    Img NVARCHAR(200),
    TypeCode NVARCHAR(50)
);
CREATE TABLE IF NOT EXISTS VersionNotice (
    id INTEGER PRIMARY KEY AUTOINCREMENT,
    versionID INT,
    notice NVARCHAR(500),
    isUsing BIT
);
CREATE TABLE IF NOT EXISTS ImgLog (
    id INTEGER PRIMARY KEY AUTOINCREMENT,
    LogMsg NVARCHAR(500),
    userid NVARCHAR(50),
    userName NVARCHAR(50),
    ServerIP NVARCHAR(50),
    DatabaseName NVARCHAR(50),
    Size NVARCHAR(50),
    LogDate DATETIME DEFAULT CURRENT_TIMESTAMP
);
