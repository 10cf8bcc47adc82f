-- HW_CPainting database: the tables and columns that the site and SqlProvider name.
CREATE TABLE GH_ImgsCategory (
    SakeyiID INT IDENTITY(1,1) PRIMARY KEY,
    LevelOneNum NVARCHAR(50),
    LevelTwoNum NVARCHAR(50),
    CategoryLevelOne NVARCHAR(100),
    CategoryLevelTwo NVARCHAR(100)
);

CREATE TABLE GH_ImgsBaseInfo (
    RenteriaID NVARCHAR(50) PRIMARY KEY,
    Title NVARCHAR(200),
    Subject NVARCHAR(200),
    Abstract NVARCHAR(2000),
    Dynasty NVARCHAR(50),
    CreatorInfoID NVARCHAR(50),
    LevelOneNum NVARCHAR(50),
    LevelTwoNum NVARCHAR(50),
    OrderNum INT,
    CreateDate DATETIME
);

CREATE TABLE GH_ImgsData (
    BaseInfoID NVARCHAR(50),
    FilePath NVARCHAR(500),
    FilePath_S NVARCHAR(500),
    Direction NVARCHAR(20)
);

CREATE TABLE HW_AllCreatorInfo (
    CreatorInfoID NVARCHAR(50) PRIMARY KEY,
    Creator NVARCHAR(100),
    CreatorInfo NVARCHAR(2000)
);

CREATE TABLE GH_User (
    usercode NVARCHAR(50) PRIMARY KEY,
    UserPWD NVARCHAR(100)
);

CREATE TABLE Web_User (
    UserName NVARCHAR(100),
    PTitles NVARCHAR(100),
    usercode NVARCHAR(50),
    HeadImg NVARCHAR(200)
);

CREATE TABLE GH_IPRange (
    StartIP NVARCHAR(20),
    EndIP NVARCHAR(20)
);

CREATE TABLE CM_USER (
    id NVARCHAR(50) PRIMARY KEY,
    user_code NVARCHAR(50),
    USER_NAME NVARCHAR(100)
);

CREATE TABLE cm_sn (
    id NVARCHAR(50),
    sn NVARCHAR(100),
    sq NVARCHAR(100),
    qymc NVARCHAR(200)
);

CREATE TABLE dual (
    id INT IDENTITY(1,1) PRIMARY KEY,
    sID NVARCHAR(10)
);
