-- Page templates (Homepage, Content, News, News details, Gallery, Downloads, Search, Contact Us), each with
-- container 1 (main) and container 2 (side).
INSERT INTO PageTemplate (TemplateID, Title, Description, LayoutViewPath, TemplateViewPath) VALUES
(1, 'Homepage', 'The home page', '/Views/ViewLayouts/Homepage.vm', '~/Views/ViewTemplates/Homepage.vm'),
(2, 'Content', 'A content page', '/Views/ViewLayouts/TwoColumns.vm', '~/Views/ViewTemplates/Content.vm'),
(3, 'News', 'The news list', '/Views/ViewLayouts/TwoColumns.vm', '~/Views/ViewTemplates/News.vm'),
(4, 'News details', 'One news item', '/Views/ViewLayouts/TwoColumns.vm', '~/Views/ViewTemplates/NewsDetails.vm'),
(5, 'Gallery', 'An image gallery', '/Views/ViewLayouts/TwoColumns.vm', '~/Views/ViewTemplates/Gallery.vm'),
(6, 'Downloads', 'The downloads', '/Views/ViewLayouts/TwoColumns.vm', '~/Views/ViewTemplates/Downloads.vm'),
(7, 'Search', 'Search the downloads', '/Views/ViewLayouts/TwoColumns.vm', '~/Views/ViewTemplates/Search.vm'),
(8, 'Contact Us', 'The contact page', '/Views/ViewLayouts/TwoColumns.vm', '~/Views/ViewTemplates/ContactUs.vm');
SELECT setval('pagetemplate_templateid_seq', (SELECT max(TemplateID) FROM PageTemplate));
INSERT INTO PageContainer (PageContainerID, TemplateID, ContainerID, Note)
SELECT TemplateID * 2 - 2 + n, TemplateID, n, CASE n WHEN 1 THEN 'Main' ELSE 'Side' END FROM PageTemplate, generate_series(1, 2) AS n;
SELECT setval('pagecontainer_pagecontainerid_seq', (SELECT max(PageContainerID) FROM PageContainer));
