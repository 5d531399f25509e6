-- Schema of CaltaToCache.db, the teacher client's local cache.
-- DataAccessManager makes CaltaToCache.db in the program's folder from this script (embedded in
-- the assembly); App.SetDatabase copies that file to ProgramData.

-- Courseware list of each room, as the server and the uploads give it, with the cache flags.
CREATE TABLE IF NOT EXISTS Courseware
(
    id          TEXT    NOT NULL,
    roomID      INTEGER NOT NULL,
    fileId      TEXT,
    descript    TEXT,
    type        INTEGER NOT NULL DEFAULT 0,
    url         TEXT,
    h5Url       TEXT,
    previewUrl  TEXT,
    extraData   TEXT,
    resolution  TEXT,
    maxPage     INTEGER NOT NULL DEFAULT 0,
    createTime  INTEGER NOT NULL DEFAULT 0,
    isLoaded    INTEGER NOT NULL DEFAULT 0,
    isActive    INTEGER NOT NULL DEFAULT 0,
    isDisplay   INTEGER NOT NULL DEFAULT 0,
    PRIMARY KEY (id, roomID)
);

-- Local audio and video files the teacher added to a room's media list.
CREATE TABLE IF NOT EXISTS MediaFile
(
    Id          INTEGER PRIMARY KEY AUTOINCREMENT,
    RoomId      INTEGER NOT NULL,
    Name        TEXT,
    Path        TEXT,
    Extension   TEXT,
    Type        INTEGER NOT NULL DEFAULT 0
);

-- Statistics page address of each test paper published in a room; the last row is the current one.
CREATE TABLE IF NOT EXISTS TestPaper
(
    Id          INTEGER PRIMARY KEY AUTOINCREMENT,
    RoomId      INTEGER NOT NULL,
    Url         TEXT
);
