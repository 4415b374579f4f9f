-- Archive tables and procedures read and written by the permissions-update tool (PermissionsUpdate.exe).
-- Run in the archive database; the tool's registry value dbschema names the schema (here dbo).

CREATE TABLE dbo.PAM_FS_MACHINES (
    ID int NOT NULL PRIMARY KEY,
    NAME nvarchar(255) NOT NULL
)
GO

CREATE TABLE dbo.PAM_FS_ACL (
    ACL_ID bigint IDENTITY(1,1) NOT NULL PRIMARY KEY,
    ACL nvarchar(max) NULL
)
GO

CREATE TABLE dbo.PAM_FS_FOLDERS (
    FOLDER_ID int NOT NULL PRIMARY KEY,
    PARENT_ID int NULL,
    MACHINE_ID int NOT NULL,
    SHORTFOLDER nvarchar(255) NOT NULL,
    FOLDER nvarchar(2000) NOT NULL,
    ACL_ID bigint NULL,
    LAST_UPDATE datetime NULL
)
GO

CREATE TABLE dbo.PAM_FS_DOCUMENT (
    PAM_FS_DOC_ID bigint NOT NULL PRIMARY KEY,
    FOLDER_ID int NOT NULL,
    MACHINE_ID int NOT NULL,
    FILENAMEA nvarchar(255) NOT NULL,
    ACL_ID bigint NULL,
    LAST_UPDATE datetime NULL
)
GO

-- Stores @ACL for a document (@DOC0FOLDER1ACLID2 = 0) or folder (1) by its id, or into the ACL row @ID (2).
-- A document or folder without an ACL row gets a new one. @RESULT is 0 when stored, 1 when @ID is not found.
CREATE PROCEDURE dbo.SP_PAM_FSUPDATEACLBYID
    @ID bigint,
    @ACL nvarchar(max),
    @DOC0FOLDER1ACLID2 smallint,
    @RESULT smallint OUTPUT
AS
BEGIN
    DECLARE @ACLID bigint
    SET @RESULT = 1

    IF @DOC0FOLDER1ACLID2 = 2
        SET @ACLID = @ID
    ELSE IF @DOC0FOLDER1ACLID2 = 1
        SELECT @ACLID = ISNULL(ACL_ID, 0) FROM dbo.PAM_FS_FOLDERS WHERE FOLDER_ID = @ID
    ELSE
        SELECT @ACLID = ISNULL(ACL_ID, 0) FROM dbo.PAM_FS_DOCUMENT WHERE PAM_FS_DOC_ID = @ID

    IF @ACLID = 0
    BEGIN
        INSERT INTO dbo.PAM_FS_ACL (ACL) VALUES (@ACL)
        SET @ACLID = SCOPE_IDENTITY()
        IF @DOC0FOLDER1ACLID2 = 1
            UPDATE dbo.PAM_FS_FOLDERS SET ACL_ID = @ACLID WHERE FOLDER_ID = @ID
        ELSE
            UPDATE dbo.PAM_FS_DOCUMENT SET ACL_ID = @ACLID WHERE PAM_FS_DOC_ID = @ID
        SET @RESULT = 0
    END
    ELSE IF @ACLID IS NOT NULL
    BEGIN
        UPDATE dbo.PAM_FS_ACL SET ACL = @ACL WHERE ACL_ID = @ACLID
        IF @@ROWCOUNT > 0
            SET @RESULT = 0
    END
END
GO

-- Stores @ACL for the folder @PATH (@DOC0FOLDER1 = 1) or the file @FILENAME in it (0) on machine @MACHINEID.
-- @RESULT is 0 when stored, 1 when the item is not found.
CREATE PROCEDURE dbo.SP_PAM_FSUPDATEACL
    @MACHINEID int,
    @DOC0FOLDER1 smallint,
    @ACL nvarchar(max),
    @PATH nvarchar(2000),
    @FILENAME nvarchar(255),
    @RESULT smallint OUTPUT
AS
BEGIN
    DECLARE @ID bigint
    SET @RESULT = 1

    IF @DOC0FOLDER1 = 1
        SELECT @ID = FOLDER_ID FROM dbo.PAM_FS_FOLDERS
        WHERE MACHINE_ID = @MACHINEID AND FOLDER = @PATH
    ELSE
        SELECT @ID = d.PAM_FS_DOC_ID FROM dbo.PAM_FS_DOCUMENT d
        INNER JOIN dbo.PAM_FS_FOLDERS f ON f.FOLDER_ID = d.FOLDER_ID
        WHERE d.MACHINE_ID = @MACHINEID AND f.FOLDER = @PATH AND d.FILENAMEA = @FILENAME

    IF @ID IS NOT NULL
        EXEC dbo.SP_PAM_FSUPDATEACLBYID @ID, @ACL, @DOC0FOLDER1, @RESULT OUTPUT
END
GO
