-- BrivoLin local database: the full schema at the last migration's version (MigrationManager, 12),
-- no content. Build the seed database (LocalSettings._dbFileName = BrivoLin.db3) with:
--   sqlite3 Assets/BrivoLin.db3 < Database/BrivoLin.sql
-- Ids are TEXT COLLATE NOCASE, because the app lowercases some ids (MXConstants.ROOT_NODE) and not
-- others; the Repository also compares them with COLLATE NOCASE. Dates are TEXT
-- "yyyy-MM-dd HH:mm:ss.fffffff"; User.RegisteredDateTime is ticks (connections store DateTime as ticks).

CREATE TABLE Settings (Id TEXT, [Key] TEXT PRIMARY KEY, [Value] TEXT);

-- A folder: root, publication, issue (IsMasterFolder = 1, downloaded as a whole) or section.
-- ContentPublishingType holds a member name: None, IssueBased, IssueBasedTOC, FeedBased, TagBased.
CREATE TABLE Folder (
  Id TEXT PRIMARY KEY COLLATE NOCASE,
  Name TEXT,
  Subtitle TEXT,
  ImageId TEXT COLLATE NOCASE,
  PublishedDate TEXT,
  IsDownloaded INTEGER DEFAULT 0,
  IsMasterFolder INTEGER DEFAULT 0,
  WidgetLayoutId TEXT COLLATE NOCASE,
  UpdatedTimeStamp TEXT,
  [Group] TEXT,
  ContentPublishingType TEXT,
  Deleted INTEGER DEFAULT 0);

-- IsFreeContent: readable without login. IsDownloaded and UpdatedTimeStamp are optional (1 / unused).
CREATE TABLE ArticleHtml (
  Id TEXT PRIMARY KEY COLLATE NOCASE,
  Name TEXT,
  Summary TEXT,
  PublishedDate TEXT,
  ImageId TEXT COLLATE NOCASE,
  WebLink TEXT,
  Html TEXT,
  IsFreeContent INTEGER DEFAULT 0,
  IsDownloaded INTEGER DEFAULT 1,
  UpdatedTimeStamp TEXT);

-- The content tree: NodeId (= Id) of table TableName ('Folder' or 'ArticleHtml') under ParentId.
-- Children are listed by SortOrder, then insertion order. The root folder has no row here.
CREATE TABLE Structure (
  Id TEXT COLLATE NOCASE,
  ParentId TEXT COLLATE NOCASE,
  NodeId TEXT COLLATE NOCASE,
  TableName TEXT,
  [Group] TEXT,
  SortOrder INTEGER DEFAULT 0,
  PRIMARY KEY (Id, ParentId));

-- Location: an http(s) URL, or a file name in the app's local Images folder.
CREATE TABLE Image (
  Id TEXT PRIMARY KEY COLLATE NOCASE,
  Location TEXT,
  Caption TEXT,
  Source TEXT,
  UpdatedTimeStamp TEXT,
  DeletedTimeStamp TEXT,
  ParentId TEXT COLLATE NOCASE);

CREATE TABLE WidgetLayout (Id TEXT PRIMARY KEY COLLATE NOCASE, Name TEXT);

-- One row per widget of a layout, in Position order; the row with ClassName 'WidgetsContainer'
-- is the layout's container. DataQuery: a SELECT of Folder or ArticleHtml rows, [NODE_ID] = quoted folder id.
CREATE TABLE Widget (
  Id TEXT PRIMARY KEY COLLATE NOCASE,
  WidgetLayoutId TEXT COLLATE NOCASE,
  Position INTEGER DEFAULT 0,
  Name TEXT,
  ClassName TEXT,
  StyleProperties TEXT,
  DataQuery TEXT);

CREATE TABLE User (
  Id TEXT PRIMARY KEY COLLATE NOCASE,
  Name TEXT,
  UserEmail TEXT,
  IsAuthorized INTEGER,
  IsCurrentUser INTEGER,
  LastAuth TEXT,
  LoginType TEXT,
  ValmemexMembershipId TEXT,
  GphcNumber TEXT,
  PracticeArea TEXT,
  Location TEXT,
  RegisteredDateTime BIGINT,
  PermissionList TEXT,
  UserToken TEXT,
  CPDYear TEXT,
  ActiveCPDYear TEXT,
  VALMEMEXUserId int);

-- Id: the server's number; a record saved without one (the form pages) is numbered by SQLite, a member's
-- unsynced record carries a negative one. Deleted: 1 deleted, 0 or -1 (rows from before the column) not deleted.
CREATE TABLE UserContent (
  Id INTEGER PRIMARY KEY,
  ArticleId TEXT COLLATE NOCASE,
  UserId TEXT COLLATE NOCASE,
  ContentType TEXT,
  Content TEXT,
  Name TEXT,
  UpdateDate TEXT,
  Deleted integer default -1,
  CpdGuid TEXT);

-- FormType holds a FormType member name; Questions is JSON [{"Id":1},...].
CREATE TABLE Form (Id TEXT PRIMARY KEY COLLATE NOCASE, FormType TEXT, Questions TEXT, Name TEXT);

-- Options: JSON [{"Id":"1","Name":"...","Value":1},...] of a SelectList question.
CREATE TABLE FormQuestion (Id TEXT PRIMARY KEY COLLATE NOCASE, InputType TEXT, QuestionText TEXT, Options TEXT);

CREATE TABLE MCQTest (
  Id TEXT PRIMARY KEY COLLATE NOCASE,
  ArticleId TEXT COLLATE NOCASE,
  UserId TEXT COLLATE NOCASE,
  Questions TEXT,
  DateAvailable TEXT,
  ScoreNeeded INTEGER,
  IsPassed INTEGER,
  CountTaken INTEGER);

CREATE TABLE ErrorLog(Id integer primary key,ExceptionMessage text,StackTrace text,DateStamp text,AppId text);

INSERT INTO Settings ([Key], [Value]) VALUES ('DataBaseVersion', '12');
