CREATE TABLE IF NOT EXISTS Shelf (
    Id INTEGER PRIMARY KEY AUTOINCREMENT,
    "Order" int NOT NULL DEFAULT 0,
    Name nvarchar,
    Selected bit NOT NULL DEFAULT 0,
    UpdatedAt datetime,
    CreatedAt datetime NOT NULL,
    DeletedAt datetime
);

CREATE TABLE IF NOT EXISTS Book (
    Id INTEGER PRIMARY KEY AUTOINCREMENT,
    Identifier nvarchar,
    Name nvarchar,
    Path nvarchar,
    CoverPath nvarchar,
    Creator nvarchar,
    Publisher nvarchar,
    ShelfId int NOT NULL DEFAULT 0,
    DownloadedAt datetime,
    PublishedAt datetime,
    LastReadAt datetime,
    ReadTimes int NOT NULL DEFAULT 0
);

CREATE TABLE IF NOT EXISTS Bookmark (
    Id INTEGER PRIMARY KEY AUTOINCREMENT,
    BookId int NOT NULL REFERENCES Book (Id) ON DELETE CASCADE,
    "Index" int NOT NULL DEFAULT 0,
    Deleted bit NOT NULL DEFAULT 0,
    Title nvarchar,
    ManifestId nvarchar,
    Remoteid int,
    CreatedAt datetime NOT NULL,
    UpdatedAt datetime NOT NULL
);
