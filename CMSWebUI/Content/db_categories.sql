-- Categories (Home, About with Team under it, News, Gallery, Downloads, Search, Contact); the name is the address.
INSERT INTO Category (CatID, PCatID, Name, Description, Level, Node, CatSortOrder, SubCatSortOrder, ShowInMainMenu) VALUES
(1, 1, 'Home', 'Home', 1, '1.', 1, 1, true),
(2, 2, 'About', 'About us', 1, '2.', 2, 1, true),
(3, 2, 'Team', 'Our team', 2, '2.3.', 2, 2, true),
(4, 4, 'News', 'News', 1, '4.', 3, 1, true),
(5, 5, 'Gallery', 'Gallery', 1, '5.', 4, 1, true),
(6, 6, 'Downloads', 'Downloads', 1, '6.', 5, 1, true),
(7, 7, 'Search', 'Search', 1, '7.', 6, 1, false),
(8, 8, 'Contact', 'Contact us', 1, '8.', 7, 1, true);
SELECT setval('category_catid_seq', (SELECT max(CatID) FROM Category));
