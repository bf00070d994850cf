-- Admin sections (the admin controllers) and their menus (the actions), for the roles in AccessRoles.
INSERT INTO AdminSection (ID, Name, Description, ActionName, SortOrder) VALUES
(1, 'Control panel', 'Overview', 'CP', 1),
(2, 'Content', 'Content, news, image galleries and downloads', 'CMS', 2),
(3, 'Site', 'Settings, page layouts, page templates and modules', 'SiteConfig', 3);
SELECT setval('adminsection_id_seq', (SELECT max(ID) FROM AdminSection));
INSERT INTO AdminMenu (Name, AccessRoles, ActionName, SortOrder, AdminSectionID) VALUES
('Control panel', 'Root,Administrator', 'Index', 1, 1),
('Content', 'Root,Administrator', 'Index', 1, 2),
('News', 'Root,Administrator', 'News', 2, 2),
('Image galleries', 'Root,Administrator', 'Image', 3, 2),
('Downloads', 'Root,Administrator', 'Download', 4, 2),
('Site settings', 'Root', 'Index', 1, 3),
('Page layouts', 'Root', 'PageLayout', 2, 3),
('Page templates', 'Root', 'PageTemplate', 3, 3),
('Module manager', 'Root', 'ModuleManager', 4, 3);
