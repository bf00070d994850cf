-- The CMS schema on PostgreSQL (the install wizard runs this file). Deleting a category deletes its pages
-- and their content with it, deleting a gallery its gallery images, and deleting a template, a container or a
-- module the page modules placed with them.
CREATE TABLE ItemType (ItemTypeID serial PRIMARY KEY, TypeDesc varchar(255));
CREATE TABLE ImageSize (ID serial PRIMARY KEY, Width int NOT NULL DEFAULT 0, Height int NOT NULL DEFAULT 0);
CREATE TABLE Item (ItemGUID uuid PRIMARY KEY, ItemKind varchar(50) NOT NULL, ItemTypeID int, CreatedDate timestamp NOT NULL DEFAULT now(),
  FileName varchar(255), Title varchar(255), Alt varchar(255), Path varchar(500), ImageSizeID int);
CREATE TABLE Category (CatID serial PRIMARY KEY, PCatID int, Name varchar(255), Description text, ImageGUID uuid, Level int NOT NULL DEFAULT 1,
  Node varchar(500), CatSortOrder int NOT NULL DEFAULT 0, SubCatSortOrder int NOT NULL DEFAULT 0, CanShowInSitemap boolean NOT NULL DEFAULT true,
  CreatedDate timestamp NOT NULL DEFAULT now(), Visible boolean NOT NULL DEFAULT true, Active boolean NOT NULL DEFAULT true,
  ShowInMainMenu boolean NOT NULL DEFAULT false);
CREATE TABLE PopularCategory (ID uuid PRIMARY KEY, CatID int REFERENCES Category ON DELETE CASCADE,
  SubCatID int REFERENCES Category ON DELETE CASCADE, SortOrder int NOT NULL DEFAULT 0);
CREATE TABLE PageTemplate (TemplateID serial PRIMARY KEY, Title varchar(255), Description text, LayoutViewPath varchar(500),
  TemplateViewPath varchar(500), CreatedDate timestamp NOT NULL DEFAULT now());
CREATE TABLE PageContainer (PageContainerID serial PRIMARY KEY, TemplateID int REFERENCES PageTemplate ON DELETE CASCADE, ContainerID int NOT NULL DEFAULT 0, Note text,
  CreatedDate timestamp NOT NULL DEFAULT now());
CREATE TABLE Page (PageGUID uuid PRIMARY KEY, PageType varchar(50) NOT NULL DEFAULT 'Page', Title varchar(255), TemplateID int,
  AuthorizedRoles varchar(500), MetaInfo text, IsExternalLink boolean NOT NULL DEFAULT false, ExternalLink varchar(500),
  CreatedDate timestamp NOT NULL DEFAULT now(), Visible boolean NOT NULL DEFAULT true, Active boolean NOT NULL DEFAULT true,
  CatID int REFERENCES Category ON DELETE CASCADE, SortOrder int NOT NULL DEFAULT 0, PageDetailsForGUID uuid);
CREATE TABLE Module (ModuleGUID uuid PRIMARY KEY, Name varchar(255), Description text, Path varchar(500), IsCoreModule boolean NOT NULL DEFAULT false,
  CreatedDate timestamp NOT NULL DEFAULT now(), AuthorizeRoles varchar(500) NOT NULL DEFAULT '', Version varchar(50),
  IsConfigurable boolean NOT NULL DEFAULT false, ConfigName varchar(255), ModuleImageGUID uuid, ModuleType int NOT NULL DEFAULT 0,
  ModuleHandler varchar(500));
CREATE TABLE PageModule (PageModuleGUID uuid PRIMARY KEY, TemplateID int REFERENCES PageTemplate ON DELETE CASCADE,
  PageContainerID int REFERENCES PageContainer ON DELETE CASCADE, ModuleGUID uuid REFERENCES Module ON DELETE CASCADE,
  ModuleSortOrder int NOT NULL DEFAULT 0, Visible boolean NOT NULL DEFAULT true, ModuleIndex int NOT NULL DEFAULT 0,
  ModuleConfigID int NOT NULL DEFAULT 0, Title varchar(255), Description text, CssClass varchar(255), ParentGUID uuid);
CREATE TABLE ContentGroup (ContentGroupID serial PRIMARY KEY, GroupName varchar(255), GroupDesc text, CatID int, SortOrder int NOT NULL DEFAULT 0);
CREATE SEQUENCE NewsNumSeq;
CREATE TABLE Content (ContentGUID uuid PRIMARY KEY, ContentType varchar(50) NOT NULL DEFAULT 'Content', Title varchar(500), Body text,
  CreatedDate timestamp NOT NULL DEFAULT now(), Visible boolean NOT NULL DEFAULT true, PageGUID uuid REFERENCES Page ON DELETE CASCADE,
  ContentGroupID int,
  NewsNum int NOT NULL DEFAULT nextval('NewsNumSeq'), ShortDesc text, Description text, SortOrder int NOT NULL DEFAULT 0, Author varchar(255),
  NewsCatID int, DispOnHomepage boolean NOT NULL DEFAULT false, CoverVideoPath varchar(500), CoverImageGUID uuid,
  FileSize varchar(50), FileFormat varchar(50), DownloadLink varchar(500), UploadedDate timestamp NOT NULL DEFAULT now());
CREATE TABLE GalleryImage (ID uuid PRIMARY KEY, ImageGalleryGUID uuid REFERENCES Content ON DELETE CASCADE, ImageGUID uuid, Title varchar(500), SortOrder int NOT NULL DEFAULT 0,
  Visible boolean NOT NULL DEFAULT true, CreatedDate timestamp NOT NULL DEFAULT now());
CREATE TABLE MultipleLang (ID uuid PRIMARY KEY, MatchID varchar(255), ModuleName varchar(255), LangKey varchar(255), Lang varchar(50),
  Content text, CreatedDate timestamp NOT NULL DEFAULT now());
CREATE TABLE AdminSection (ID serial PRIMARY KEY, Name varchar(255), Description text, ActionName varchar(255), SortOrder int NOT NULL DEFAULT 0);
CREATE TABLE AdminMenu (AdminMenuID serial PRIMARY KEY, Name varchar(255), AccessRoles varchar(500), ActionName varchar(255),
  SortOrder int NOT NULL DEFAULT 0, AdminSectionID int);
