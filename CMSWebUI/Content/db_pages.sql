-- Pages (Home, About, Team, News with its details page, Gallery, Downloads, Search, Contact): each category's
-- default page has the category's name as its title.
INSERT INTO Page (PageGUID, PageType, Title, TemplateID, AuthorizedRoles, CatID, SortOrder, PageDetailsForGUID) VALUES
('20000000-0000-0000-0000-000000000001', 'Page', 'Home', 1, '', 1, 1, NULL),
('20000000-0000-0000-0000-000000000002', 'Page', 'About', 2, '', 2, 1, NULL),
('20000000-0000-0000-0000-000000000003', 'Page', 'Team', 2, '', 3, 1, NULL),
('20000000-0000-0000-0000-000000000004', 'Page', 'News', 3, '', 4, 1, NULL),
('20000000-0000-0000-0000-000000000005', 'DetailsPage', 'News item', 4, '', 4, 2, '20000000-0000-0000-0000-000000000004'),
('20000000-0000-0000-0000-000000000006', 'Page', 'Gallery', 5, '', 5, 1, NULL),
('20000000-0000-0000-0000-000000000007', 'Page', 'Downloads', 6, '', 6, 1, NULL),
('20000000-0000-0000-0000-000000000008', 'Page', 'Search', 7, '', 7, 1, NULL),
('20000000-0000-0000-0000-000000000009', 'Page', 'Contact', 8, '', 8, 1, NULL);
-- The gallery of the Gallery page, which the admin fills with images.
INSERT INTO Content (ContentGUID, ContentType, Title, PageGUID) VALUES
('50000000-0000-0000-0000-000000000001', 'ImageGallery', 'Gallery', '20000000-0000-0000-0000-000000000006');
