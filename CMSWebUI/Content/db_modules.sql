-- Core modules: one for each module handler of the plug-in (OblaTro.Modules); Path is the module's template.
INSERT INTO Module (ModuleGUID, Name, Description, Path, IsCoreModule, AuthorizeRoles, Version, IsConfigurable, ConfigName, ModuleType, ModuleHandler) VALUES
('10000000-0000-0000-0000-000000000001', 'Content', 'The page''s content', '/Views/ModuleTemplates/Content.vm', true, '', '1.0', true, 'Content', 0, 'OblaTro.Modules.Content'),
('10000000-0000-0000-0000-000000000002', 'Sub navigation', 'The pages beside this one', '/Views/ModuleTemplates/SubNav.vm', true, '', '1.0', false, 'SubNav', 0, 'OblaTro.Modules.SubNav'),
('10000000-0000-0000-0000-000000000003', 'Bread crumbs', 'The path to this page', '/Views/ModuleTemplates/BreadCrumbMenu.vm', true, '', '1.0', false, 'BreadCrumbMenu', 0, 'OblaTro.Modules.BreadCrumbMenu'),
('10000000-0000-0000-0000-000000000004', 'News list', 'The news of the page, paged', '/Views/ModuleTemplates/EventList.vm', true, '', '1.0', true, 'NewsList', 0, 'OblaTro.Modules.EventList'),
('10000000-0000-0000-0000-000000000005', 'News details', 'One news item', '/Views/ModuleTemplates/EventDetails.vm', true, '', '1.0', true, 'NewsDetails', 0, 'OblaTro.Modules.EventDetails'),
('10000000-0000-0000-0000-000000000006', 'Image gallery', 'The gallery of the page, paged', '/Views/ModuleTemplates/EventPhotos.vm', true, '', '1.0', true, 'ImageGallery', 0, 'OblaTro.Modules.EventPhotos'),
('10000000-0000-0000-0000-000000000007', 'Download list', 'The downloads, paged', '/Views/ModuleTemplates/DownloadList.vm', true, '', '1.0', true, 'DownloadList', 0, 'OblaTro.Modules.DownloadList'),
('10000000-0000-0000-0000-000000000008', 'Search', 'Downloads by keyword', '/Views/ModuleTemplates/Search.vm', true, '', '1.0', true, 'Search', 0, 'OblaTro.Modules.Search'),
('10000000-0000-0000-0000-000000000009', 'Contact us', 'The contact form', '/Views/ModuleTemplates/Contact.vm', true, '', '1.0', true, 'Contact', 2, 'OblaTro.Modules.Contact');
-- The item type of images, and the image shown where an item has none (NoImageGuid, NoImage in Module.cfg.xml).
INSERT INTO ItemType (ItemTypeID, TypeDesc) VALUES (1, 'Image');
SELECT setval('itemtype_itemtypeid_seq', 1);
INSERT INTO Item (ItemGUID, ItemKind, ItemTypeID, FileName, Title, Alt, Path) VALUES
('40000000-0000-0000-0000-000000000001', 'Image', 1, 'noimage.gif', 'No image', 'No image', '/Content/Upload/noimage.gif');
