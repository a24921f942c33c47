/*
 * Brings the device's SQLite schema and seeded form data up to date one version at a time.
 * ExecuteMigrationScripts reads the stored version through the repository and runs the statements
 * for that version only. It then writes the next number into the Settings table and calls itself,
 * so each level of recursion re-reads the version and picks the following step. Each step must
 * leave a higher number stored, or the next level would choose the same branch again. The app-wide
 * property IsDataMigrationInProgress is set on every entry and is cleared only where the chain
 * stops.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BRINOFEN.Base.Models.Content.Learning;
using Xamarin.Forms;

namespace BRINOFEN.Base.Services
{
    /// <summary>
    /// All work goes through one repository held for the object's lifetime. That repository
    /// supplies the version number, runs raw SQL text, and reads and saves user content.
    /// </summary>
    public class MigrationManager
    {
        /// <summary>
        /// Every branch uses this field, including the first version lookup, so it must hold a
        /// usable repository before ExecuteMigrationScripts is called.
        /// </summary>
        readonly Repository _contentRepository;
        /// <summary>
        /// Only stores the repository; nothing is read or changed until ExecuteMigrationScripts
        /// runs.
        /// </summary>
        public MigrationManager(Repository contentRepository)
        {
            _contentRepository = contentRepository;
        }
        /// <summary>
        /// This method executes migration scripts on the device from the currently installed version to the next version up.
        /// It is set up to run recursively to run through to the latest version where multiple executions are required.
        /// </summary>
        /// <returns></returns>
        public bool ExecuteMigrationScripts()
        {
            // This flag stays true until a branch finds nothing left to run. Only version 0, a
            // failed version 3 step and the final fall-through reset it, so a step that throws
            // outside a try leaves it set.
            Application.Current.Properties["IsDataMigrationInProgress"] = true;
            // Check current version
            int currentDBVersion = _contentRepository.GetCurrentDBVersion();
            // Version 0 means there is nothing to apply: no SQL runs and the chain ends at once.
            if (currentDBVersion == 0) // No migration required
            {
                Application.Current.Properties["IsDataMigrationInProgress"] = false;
                // The result is true here and in the version 1 and 2 branches, and false in every
                // later branch. The recursive call's result is discarded, so a caller sees only
                // the result of the first level, whatever deeper levels did.
                return true;
            }
            else if (currentDBVersion == 1) // Version 1.0 is installed, migrate to 2.0
            {
                // Here the version row is rewritten before the schema change runs. If the ALTER
                // throws, the empty catch swallows it, and the recursive call reads 2 and moves
                // on.
                try
                {
                    // Deleting first and then inserting leaves a single DataBaseVersion row
                    // holding '2', whether or not a row existed before.
                    string SQLAlterVersion = "DELETE FROM Settings WHERE Key = 'DataBaseVersion'";
                    _contentRepository.ExecuteSQLCommand(SQLAlterVersion);
                    string SQLInsert = "INSERT OR REPLACE INTO Settings ([Key], [Value]) VALUES('DataBaseVersion', '2')";
                    _contentRepository.ExecuteSQLCommand(SQLInsert);
                    // Existing Image rows get NULL in the new ParentId column, because no default
                    // is given.
                    string SQLAlterImagesTable = "ALTER TABLE Image ADD ParentId TEXT";
                    _contentRepository.ExecuteSQLCommand(SQLAlterImagesTable);

                }
                catch (Exception ex)
                {

                }
                // Recursive call to make sure any subsequent migration scripts run
                ExecuteMigrationScripts();
                return true;
            }
            else if (currentDBVersion == 2) // Version 2.0 is installed, migrate to 3.0
            {
                // Same order as the version 1 step: the stored version becomes '3' before the
                // Widget change, and any exception is swallowed before the recursive call.
                try
                {
                    string SQLAlterVersion = "DELETE FROM Settings WHERE Key = 'DataBaseVersion'";
                    _contentRepository.ExecuteSQLCommand(SQLAlterVersion);
                    string SQLInsert = "INSERT OR REPLACE INTO Settings ([Key], [Value]) VALUES('DataBaseVersion', '3')";
                    _contentRepository.ExecuteSQLCommand(SQLInsert);
                    // Existing Widget rows read NULL in DataQuery until something writes it.
                    string SQLAlterWidgetTable = "ALTER TABLE Widget ADD DataQuery Text";
                    _contentRepository.ExecuteSQLCommand(SQLAlterWidgetTable);

                }
                catch (Exception ex)
                {

                }
                // Recursive call to make sure any subsequent migration scripts run
                ExecuteMigrationScripts();
                return true;
            }
            else if (currentDBVersion == 3) // Version 3.0 is installed, migrate to 4.0
            {
                // Unlike the version 1 and 2 steps, the version is written last, as an UPDATE of
                // the existing row. Any exception in this block also skips the recursive call.
                try
                {
                    // Replace form -- PaceForm_bfa8ebf8325d41cd85caec4b2628ce12.json
                    // The form with Id 4 will be identified by the following string -- 02c0fde3-2e70-4cf4-9a63-d9dd801a288e. Keep the rest of the form unchanged
                    String SQLDeleteFormQuestions = "UPDATE Form SET Questions = '[{\"Id\":1}, {\"Id\":8},{\"Id\":12},{\"Id\":13},{\"Id\":9}]' WHERE Id = 4";
                    // Form 4's Questions column holds a JSON array of question ids in display
                    // order. It becomes 1, 8, 12, 13, 9, and it refers to questions 12 and 13
                    // before the inserts below create their rows.
                    _contentRepository.ExecuteSQLCommand(SQLDeleteFormQuestions);

                    // Update Form Question with Id 8
                    // Information required from the JSON -- PaceForm_bfa8ebf8325d41cd85caec4b2628ce12.json
                    //      {
                    //          "Id": 8,
                    //          "InputType": "LongText",
                    //          "QuestionText": "Please give the <b><u>name</u></b> of your peer on this occasion"
                    //      },
                    String SQLUpdateFormQuestion8 = @"UPDATE FormQuestion
                                                SET QuestionText = 'Please give the name of your peer on this occasion'
                                                WHERE Id = 8";
                    // Only the text of question 8 changes; its InputType stays as stored.
                    _contentRepository.ExecuteSQLCommand(SQLUpdateFormQuestion8);

                    //
                    // Insert FormQuestion with Id 12
                    // Information required from the JSON -- PaceForm_bfa8ebf8325d41cd85caec4b2628ce12.json
                    //      {
                    //          "Id": 12,
                    //          "InputType": "LongText",
                    //          "QuestionText": "Please give the contact details of your peer on this occasion"
                    //      },

                    String SQLInsertFormQuestion12 = @"INSERT INTO FormQuestion (Id, InputType, QuestionText)
                                                   VALUES (12, 'LongText', 'Please give the contact details of your peer on this occasion')";
                   // A plain INSERT fails if id 12 already exists. ExecuteSQLCommand then returns
                   // false without throwing, and the rest of this block still runs.
                   _contentRepository.ExecuteSQLCommand(SQLInsertFormQuestion12);

                    // Insert FormQuestion with Id 13
                    // Information required from the JSON -- PaceForm_bfa8ebf8325d41cd85caec4b2628ce12.json
                    //      {
                    //          "Id": 13,
                    //          "InputType": "LongText",
                    //          "QuestionText": "Please give the role of your peer on this occasion"
                    //      }
                    String SQLInsertFormQuestion13 = @"INSERT INTO FormQuestion (Id, InputType, QuestionText)
                                            VALUES (13, 'LongText', 'Please give the role of your peer on this occasion')";
                    // Same plain insert as for id 12. Form 4 lists question 13 whatever this
                    // insert does.
                    _contentRepository.ExecuteSQLCommand(SQLInsertFormQuestion13);

                    //get user id
                    string userId = _contentRepository.GetCurrentUserId();
                    //get all user content for user id
                    List<UserContent> contents = _contentRepository.GetUserContentForUserId(userId);
                    //update field with minus one hour
                    foreach (UserContent item in contents)
                    {
                        // Each item leaves a before-and-after pair of log entries through
                        // LogError, the same call the catch below uses for failures.
                        _contentRepository.LogError("userContentTimeStampBeforeUpdate", item.UpdateDate);
                        // new DateTime() equals DateTime.MinValue, zero ticks. The check below
                        // treats that value as meaning the stamp could not be read.
                        DateTime ts = new DateTime();
                        try
                        {
                            // First attempt: the stored text is parsed as a formatted date and
                            // time, using the current culture's rules.
                            ts = DateTime.Parse(item.UpdateDate);
                        }
                        catch (Exception)
                        {
                            try
                            {
                                // Fallback: the text is read as a tick count of 100-nanosecond
                                // units. If this also fails, ts keeps MinValue.
                                ts = new DateTime(long.Parse(item.UpdateDate));
                            }
                            catch (Exception ex)
                            {

                            }
                        }
                        // A stamp that could not be read is replaced by the current UTC time. A
                        // null UpdateDate also lands here, because both Parse calls throw on null.
                        if (ts == new DateTime())
                        {
                            ts = DateTime.UtcNow;
                        }
                        // Worked case: a stamp of 10:30:00 becomes 09:30:00.0000000, rewritten in
                        // a fixed-width year-first form with seven fraction digits. AddHours keeps
                        // the Kind of the parsed value, so no zone conversion takes place.
                        item.UpdateDate = ts.AddHours(-1).ToString("yyyy-MM-dd HH:mm:ss.fffffff");
                        // Items are saved one at a time. If a save throws, control jumps to the
                        // catch: earlier items stay shifted and the stored version stays 3.
                        _contentRepository.SaveUserContent(item);
                        _contentRepository.LogError("userContentTimeStampAfterUpdate", item.UpdateDate);
                    }
                    //if last update was just now, set it to some time in the past
                    if (!string.IsNullOrWhiteSpace(userId))
                    {
                        // The user's newest row, by text order of UpdateDate, gets the current UTC
                        // time in the same fixed-width format. That format makes text order match
                        // time order, so this row sorts after every shifted row.
                        string date = DateTime.UtcNow.ToString("yyyy-MM-dd HH:mm:ss.fffffff");
                        // Single quotes are doubled so the id can sit inside the SQL string
                        // literal; for example, ab'c becomes ab''c.
                        string escapedUserId = userId.Replace("'", "''");
                        string SQLUpdateCPD = $"UPDATE UserContent SET UpdateDate = '{date}' WHERE Id = (SELECT Id FROM UserContent WHERE UserId = '{escapedUserId}' ORDER BY UpdateDate DESC LIMIT 1)";
                        _contentRepository.ExecuteSQLCommand(SQLUpdateCPD);
                    }
                    // If any of the SQL statements fail, then we don't update the version number and the users will remain in an update loop
                    // Not updating the version number in the table will mean all of the NEXT version SQL statements will run and that is we leave the user
                    string SQLUpdateVersion = "UPDATE Settings SET Value = 4 WHERE Key = 'DataBaseVersion'";
                    // This line is reached only if every call above returned without throwing. The
                    // recursive call below then reads 4.
                    _contentRepository.ExecuteSQLCommand(SQLUpdateVersion);
                }
                catch (Exception ex)
                {
                    // The version stays 3, so this step runs again at the next start, not at once
                    // in a loop; the cause is kept in the settings.
                    _contentRepository.LogError("MigrationError", ex.Message);
                    Application.Current.Properties["IsDataMigrationInProgress"] = false;
                    // No recursion happens on this path, so versions above 3 are not attempted
                    // during this call.
                    return false;
                }
                // Recursive call to make sure any subsequent migration scripts run
                ExecuteMigrationScripts();
                // False is returned even when the step and the recursion succeed. From version 3
                // on, false does not signal a failure.
                return false;
            }
            else if (currentDBVersion == 4) // Version 4.0 is installed, migrate to 5.0
            {
                // Additions for resource panel
                string SQLAddResoucePanelPermissions = "ALTER TABLE User ADD PermissionList TEXT";
                // From version 4 on, no step is wrapped in try. An exception from any call
                // propagates to the caller before the version write and before the recursion.
                _contentRepository.ExecuteSQLCommand(SQLAddResoucePanelPermissions);

                string SQLAddResoucePanelUserToken = "ALTER TABLE User ADD UserToken TEXT";
                _contentRepository.ExecuteSQLCommand(SQLAddResoucePanelUserToken);

                string SQLUpdateVersion = "UPDATE Settings SET Value = 5 WHERE Key = 'DataBaseVersion'";
                // Every later step ends with an UPDATE of the existing DataBaseVersion row. The
                // row must already exist, since an UPDATE that matches no row changes nothing.
                _contentRepository.ExecuteSQLCommand(SQLUpdateVersion);

                // Recursive call to make sure any subsequent migration scripts run
                ExecuteMigrationScripts();
                return false;
            }
            else if (currentDBVersion == 5) // Version 5.0 is installed, migrate to 6.0
            {
                // The Options column holds a JSON list of choices; the version 11 step fills it
                // for the select-list question 28.
                string SQLAddFormQuestionsOptions = "ALTER TABLE FormQuestion ADD Options TEXT";
                _contentRepository.ExecuteSQLCommand(SQLAddFormQuestionsOptions);

                string SQLAddActiveCPDYearUnderscore = "ALTER TABLE User ADD CPDYear TEXT";
                // This column is named CPDYear; the version 6 step adds a separate column named
                // ActiveCPDYear.
                _contentRepository.ExecuteSQLCommand(SQLAddActiveCPDYearUnderscore);
                string SQLUpdateVersion = "UPDATE Settings SET Value = 6 WHERE Key = 'DataBaseVersion'";
                // In this step the version is written before the remaining statements. If one of
                // them throws, the stored version is already 6.
                _contentRepository.ExecuteSQLCommand(SQLUpdateVersion);
                // WELRATIX special: set all WELRATIX users to unauthorised when updating to version 6
                if ((string)Application.Current.Resources["RootParentId"] == "2958B82C-F178-4975-924A-D7E4572DF252")
                {
                    // This runs only when the app resource RootParentId equals the identifier
                    // tested above. Users with LoginType Subscriber are marked neither authorised
                    // nor current, in two separate updates.
                    string SQLUnauthoriseWELRATIXUsers = "UPDATE User SET IsAuthorized = 0 WHERE LoginType = 'Subscriber'";
                    _contentRepository.ExecuteSQLCommand(SQLUnauthoriseWELRATIXUsers);
                    SQLUnauthoriseWELRATIXUsers = "UPDATE User SET IsCurrentUser = 0 WHERE LoginType = 'Subscriber'";
                    _contentRepository.ExecuteSQLCommand(SQLUnauthoriseWELRATIXUsers);

                }
                // The brackets are needed because GROUP is an SQL keyword.
                string SQLAlterFolderTableToHaveGroups = "ALTER TABLE Folder ADD [Group] TEXT";
                _contentRepository.ExecuteSQLCommand(SQLAlterFolderTableToHaveGroups);

                // Recursive call to make sure any subsequent migration scripts run
                ExecuteMigrationScripts();
                return false;
            }
            else if (currentDBVersion == 6)
            {
                // Again there is no try. The ALTERs and INSERTs run in sequence, and the version
                // becomes 7 only after the last of them.
                string SQLAlterFolderTableToHaveGroups = "ALTER TABLE Folder ADD [Group] TEXT";
                _contentRepository.ExecuteSQLCommand(SQLAlterFolderTableToHaveGroups);

                string SQLAddResoucePanelUserToken = "ALTER TABLE User ADD UserToken TEXT";
                _contentRepository.ExecuteSQLCommand(SQLAddResoucePanelUserToken);

                string SQLAddActiveCPDYearUnderscore = "ALTER TABLE User ADD ActiveCPDYear TEXT";
                _contentRepository.ExecuteSQLCommand(SQLAddActiveCPDYearUnderscore);

                string SQLAlterStructureTableToHaveGroups = "ALTER TABLE Structure ADD [Group] TEXT";
                _contentRepository.ExecuteSQLCommand(SQLAlterStructureTableToHaveGroups);


                // The new integer column reads NULL for existing users.
                string SQLAlterUserTable = "ALTER TABLE User ADD VALMEMEXUserId int";
                _contentRepository.ExecuteSQLCommand(SQLAlterUserTable);

                // Pace form update 
                String SQLDeleteFormQuestions = "UPDATE Form SET Questions = '[{\"Id\":1},{\"Id\":8},{\"Id\":13},{\"Id\":24},{\"Id\":25},{\"Id\":26},{\"Id\":9}]' WHERE Id = 4";
                // Form 4's list becomes 1, 8, 13, 24, 25, 26, 9. Question 12 drops out of the
                // form, but its FormQuestion row stays.
                _contentRepository.ExecuteSQLCommand(SQLDeleteFormQuestions);

                String SQLAddQuestion24 = @"INSERT INTO FormQuestion (Id, InputType, QuestionText)
                                        VALUES(24, 'LongText', 'Please give the organisation of your peer on this occasion')";
                // Questions 24 to 26 are inserted with fixed ids that match the ids just listed
                // for Form 4.
                _contentRepository.ExecuteSQLCommand(SQLAddQuestion24);

                string SQLAddQuestion25 = @"INSERT INTO FormQuestion (Id, InputType, QuestionText)
	                                    VALUES (25, 'LongText', 'Please give the telephone number of your peer on this occasion')";
                _contentRepository.ExecuteSQLCommand(SQLAddQuestion25);

                string SQLAddQuestion26 = @"INSERT INTO FormQuestion (Id, InputType, QuestionText)
	                                    VALUES (26, 'LongText', 'Please give the email address of your peer on this occasion')";
                _contentRepository.ExecuteSQLCommand(SQLAddQuestion26);

                string SQLAlterUserContent = @"ALTER TABLE UserContent ADD Deleted integer default -1";
                // Because of the column default, existing UserContent rows read -1 in Deleted. The
                // Folder.Deleted column added at version 9 defaults to 0 instead.
                _contentRepository.ExecuteSQLCommand(SQLAlterUserContent);

                string SQLAlterUserContentCPD = @"ALTER TABLE UserContent ADD CpdGuid TEXT";
                // CpdGuid reads NULL for existing rows until content is saved with one.
                _contentRepository.ExecuteSQLCommand(SQLAlterUserContentCPD);

                string SQLUpdateVersion = "UPDATE Settings SET Value = 7 WHERE Key = 'DataBaseVersion'";
                _contentRepository.ExecuteSQLCommand(SQLUpdateVersion);

                // Recursive call to make sure any subsequent migration scripts run
                ExecuteMigrationScripts();
                return false;
            }
            else if (currentDBVersion == 7)
            {
                // The column is declared integer. SQLite's type affinity still keeps the text
                // values that the version 8 step writes, such as 'FeedBased', as text.
                String SQLAlterFolderTableToHaveContentPublishingType = "ALTER TABLE Folder ADD ContentPublishingType integer";
                _contentRepository.ExecuteSQLCommand(SQLAlterFolderTableToHaveContentPublishingType);
                String SQLAddQuestion27 = @"INSERT INTO FormQuestion (Id, InputType, QuestionText)
                                        VALUES(27, 'VerifiedEmail', 'Please give the email address of your peer on this occasion')";
                // Question 27 uses the VerifiedEmail input type instead of LongText.
                _contentRepository.ExecuteSQLCommand(SQLAddQuestion27);
                String SQLUpdatePACEFormQuestions = "UPDATE Form SET Questions = '[{\"Id\":1},{\"Id\":8},{\"Id\":13},{\"Id\":24},{\"Id\":25},{\"Id\":27},{\"Id\":9}]' WHERE Id = 4";
                // Form 4 swaps question 26 for 27, giving 1, 8, 13, 24, 25, 27, 9. Row 26 stays in
                // FormQuestion.
                _contentRepository.ExecuteSQLCommand(SQLUpdatePACEFormQuestions);
                string SQLUpdateVersion = "UPDATE Settings SET Value = 8 WHERE Key = 'DataBaseVersion'";
                _contentRepository.ExecuteSQLCommand(SQLUpdateVersion);
                // Recursive call to make sure any subsequent migration scripts run
                ExecuteMigrationScripts();
                return false;
            }
            else if (currentDBVersion == 8)
            {
                // At most one of these two tests matches, and each sets a publishing type only on
                // master folders whose column is still NULL. Folders that already have a value
                // keep it, and any other RootParentId changes no folders.
                if ((string)Application.Current.Resources["RootParentId"] == "63819644-076B-4604-B1FE-CABA97CC3057")
                {
                    string SQLAUpdatePaceToHaveContentPublishingType = "UPDATE Folder SET ContentPublishingType = 'IssueBasedTOC' WHERE ContentPublishingType IS NULL AND IsMasterFolder = 1";
                    _contentRepository.ExecuteSQLCommand(SQLAUpdatePaceToHaveContentPublishingType);
                }
                else if ((string)Application.Current.Resources["RootParentId"] == "2958B82C-F178-4975-924A-D7E4572DF252")
                {
                    string SQLUpdateWelratixToHaveContentPublishingType = "UPDATE Folder SET ContentPublishingType = 'FeedBased' WHERE ContentPublishingType IS NULL AND IsMasterFolder = 1";
                    _contentRepository.ExecuteSQLCommand(SQLUpdateWelratixToHaveContentPublishingType);
                }
                String SQLUpdatePACEFormQuestionsDescription = @"UPDATE FormQuestion SET QuestionText = 'Describe an unplanned event or activity that enabled you to learn something new or refresh your knowledge or skills' WHERE Id = 6";
                // The new text for question 6 applies in every app, whatever RootParentId is.
                _contentRepository.ExecuteSQLCommand(SQLUpdatePACEFormQuestionsDescription);
                if ((string)Application.Current.Resources["RootParentId"] == "2958B82C-F178-4975-924A-D7E4572DF252")
                {
                    String SQLUpdateWELRATIXFormQuestions10 = @"UPDATE FormQuestion SET QuestionText = 'Provide us with a reflective account of how you met one or more of the standards for pharmacy professionals. The GPhC will tell you which standard(s) to choose from each year' WHERE Id = 10";
                    // Question 10's text and Form 5's list (1, 10) change only when RootParentId
                    // equals the second identifier.
                    _contentRepository.ExecuteSQLCommand(SQLUpdateWELRATIXFormQuestions10);
                    String SQLUpdateWELRATIXFormComposition = "UPDATE Form SET Questions = '[{\"Id\":1},{\"Id\":10}]' WHERE Id = 5";
                    _contentRepository.ExecuteSQLCommand(SQLUpdateWELRATIXFormComposition);
                }
                string SQLUpdateVersion = "UPDATE Settings SET Value = 9 WHERE Key = 'DataBaseVersion'";
                _contentRepository.ExecuteSQLCommand(SQLUpdateVersion);
                // Recursive call to make sure any subsequent migration scripts run
                ExecuteMigrationScripts();
                return false;
            }
            else if (currentDBVersion == 9)
            {
                // logging error table
                string SQLAlterFolderTableToHaveDeleted = "ALTER TABLE Folder ADD Deleted integer default 0";
                // Existing folders read 0 in the new Deleted column.
                _contentRepository.ExecuteSQLCommand(SQLAlterFolderTableToHaveDeleted);

                string SQLUpdateUsersFromDevicesWithOtherUserTypes = "UPDATE User SET IsAuthorized = 0, IsCurrentUser = 0 WHERE length(Id) > 80";
                // Users whose Id text is longer than 80 characters get both flags set to 0.
                // SQLite's length() counts the characters of the stored text.
                _contentRepository.ExecuteSQLCommand(SQLUpdateUsersFromDevicesWithOtherUserTypes);

                string SQLUpdateErrorLogTable = $"CREATE TABLE ErrorLog(" +
                    $"Id integer primary key," +
                    $"ExceptionMessage text," +
                    $"StackTrace text," +
                    $"DateStamp text," +
                    $"AppId text)";
                // Declaring Id as integer primary key makes it an alias for SQLite's rowid, so
                // rows inserted without an Id get one assigned.
                _contentRepository.ExecuteSQLCommand(SQLUpdateErrorLogTable);

                string SQLUpdateVersion = "UPDATE Settings SET Value = 10 WHERE Key = 'DataBaseVersion'";
                _contentRepository.ExecuteSQLCommand(SQLUpdateVersion);
                // Recursive call to make sure any subsequent migration scripts run
                ExecuteMigrationScripts();
                return false;
            }
            else if (currentDBVersion == 10)
            {
                string SQLUpdateVersion = "UPDATE Settings SET Value = 11 WHERE Key = 'DataBaseVersion'";
                // Version 10 has no schema work; it only moves the number to 11.
                _contentRepository.ExecuteSQLCommand(SQLUpdateVersion);
                // Recursive call to make sure any subsequent migration scripts run
                ExecuteMigrationScripts();
                return false;
            }
            else if (currentDBVersion == 11)
            {
                // Both years come from UtcNow: year N becomes active and year N-1 becomes last
                // submitted. Near midnight at year end, the UTC year can differ from the local
                // one.
                _contentRepository.SetCurrentUserActiveCPDYear(DateTime.UtcNow.Year);
                _contentRepository.SetLastSubmittedCPDYear(DateTime.UtcNow.Year - 1);

                string SQLCreateCPDActivityListFormQuestion = "INSERT INTO FormQuestion (Id, InputType, QuestionText, Options) VALUES(28, 'SelectList', 'Type of activity', '[   {\"Id\":\"1\", \"Name\":    \"Achieve Chartered status (such as RCSP, RSES etc.) (Admitted)\",\"Value\": 1 }, {\"Id\":\"2\", \"Name\":    \"Attend exhibitions / trade shows (such as CTX, IFSEC, ISX, ST21 etc.) (1 exhibition day)\",\"Value\": 1 }, {\"Id\":\"3\", \"Name\":    \"Attend exhibitions to represent/promote security organisations (IFSEC, CTX, ISX, ST21 etc.) (2 hours)\",\"Value\": 1 }, {\"Id\":\"4\", \"Name\":    \"Attend Institute and CPD/ATP Partner events (1 learning hour)\",\"Value\": 2 }, {\"Id\":\"5\", \"Name\":    \"Attend other security/management events (training courses, lectures, workshops, conferences, seminars) (1 learning hour)\",\"Value\": 1 }, {\"Id\":\"6\", \"Name\":    \"Attend webinars/MOOCs (1 learning hour)\",\"Value\": 1 }, {\"Id\":\"7\", \"Name\":    \"Chair an event or meeting (1 hour)\",\"Value\": 1 }, {\"Id\":\"8\", \"Name\":    \"CSyP: Attend CSPRA meetings (1 hour)\",\"Value\": 1 }, {\"Id\":\"9\", \"Name\":    \"CSyP: Complete DAR/EOI assessments for RCSP admittance (1 assessment)\",\"Value\": 1 }, {\"Id\":\"10\", \"Name\":    \"CSyP: Interview an RCSP applicant (1 interview)\",\"Value\": 3 }, {\"Id\":\"11\", \"Name\":    \"CSyP: Undertake RCSP development work, sub-groups, research (1 hour)\",\"Value\": 1 }, {\"Id\":\"12\", \"Name\":    \"Deliver a presentation (1 presentation)\",\"Value\": 1 }, {\"Id\":\"13\", \"Name\":    \"Deliver a training course (1 learning hour)\",\"Value\": 1 }, {\"Id\":\"14\", \"Name\":    \"Develop programmes and projects aimed at helping/educating others (1 hour)\",\"Value\": 1 }, {\"Id\":\"15\", \"Name\":    \"Develop/assess course work or develop/mark examination papers (1 hour)\",\"Value\": 1 }, {\"Id\":\"16\", \"Name\":    \"Give a magazine interview (1 interview)\",\"Value\": 1 }, {\"Id\":\"17\", \"Name\":    \"Introduce a new member to the organisation/association (1 new joiner)\",\"Value\": 1 }, {\"Id\":\"18\", \"Name\":    \"Join a recognised security organisation or association (Admitted)\",\"Value\": 1 }, {\"Id\":\"19\", \"Name\":    \"Judge industry sector awards (1 hours)\",\"Value\": 1 }, {\"Id\":\"20\", \"Name\":    \"Make other contributions to security or management (1 hour)\",\"Value\": 1 }, {\"Id\":\"21\", \"Name\":    \"Organise security or management educational event or exhibition stand (1 event)\",\"Value\": 1 }, {\"Id\":\"22\", \"Name\":    \"Participate in Board/committee work as a volunteer  (1 hour)\",\"Value\": 1 }, {\"Id\":\"23\", \"Name\":    \"Participate in mentoring and/or shadowing activity (1 hour)\",\"Value\": 1 }, {\"Id\":\"24\", \"Name\":    \"Participate remotely in discussion forums, online customer/student surveys etc. (1 hour)\",\"Value\": 1 }, {\"Id\":\"25\", \"Name\":    \"Providing ad hoc security/management/specialist advice (1 hour)\",\"Value\": 1 }, {\"Id\":\"26\", \"Name\":    \"Qual: Achieve BeltaTix Level 3 : Certificate in Security Management (Complete)\",\"Value\": 3 }, {\"Id\":\"27\", \"Name\":    \"Qual: Achieve BeltaTix Level 5: Diploma in Security Management (Complete)\",\"Value\": 5 }, {\"Id\":\"28\", \"Name\":    \"Qual: Achieve BeltaTix Level 7 : Advanced Diploma in Security Management (Complete)\",\"Value\": 7 }, {\"Id\":\"29\", \"Name\":    \"Qual: Gain a Level 2 security/management qualification (1 qualification)\",\"Value\": 2 }, {\"Id\":\"30\", \"Name\":    \"Qual: Gain a Level 3 security/management qualification (1 qualification)\",\"Value\": 3 }, {\"Id\":\"31\", \"Name\":    \"Qual: Gain a Level 4 security/management qualification (1 qualification)\",\"Value\": 4 }, {\"Id\":\"32\", \"Name\":    \"Qual: Gain a Level 5 security/management qualification (1 qualification)\",\"Value\": 5 }, {\"Id\":\"33\", \"Name\":    \"Qual: Gain a Level 6 security/management qualification (1 qualification)\",\"Value\": 6 }, {\"Id\":\"34\", \"Name\":    \"Qual: Gain a Level 7 security/management qualification (1 qualification)\",\"Value\": 7 }, {\"Id\":\"35\", \"Name\":    \"Qual: Gain a Level 8 security/management qualification (1 qualification)\",\"Value\": 8 }, {\"Id\":\"36\", \"Name\":    \"Qual: Study BeltaTix Level 3: Certificate in Security Management - per hour of study (1 hour)\",\"Value\": 1 }, {\"Id\":\"37\", \"Name\":    \"Qual: Study BeltaTix Level 5: Diploma in Security Management - per hour of study (1 hour)\",\"Value\": 1 }, {\"Id\":\"38\", \"Name\":    \"Qual: Study BeltaTix Level 7: Advanced Diploma in Security Management - per hour of study (1 hour)\",\"Value\": 1 }, {\"Id\":\"39\", \"Name\":    \"Read general trade magazines, websites, journals, books, texts, podcasts (2 hours)\",\"Value\": 1 }, {\"Id\":\"40\", \"Name\":    \"Read reference/text books (not for a qualification) (1 hour)\",\"Value\": 1 }, {\"Id\":\"41\", \"Name\":    \"Read/study for a recognised security/risk/management qualification (1 hour)\",\"Value\": 1 }, {\"Id\":\"42\", \"Name\":    \"Serve as a Justice of the Peace, Miltary Reserves/Cadet Leader, Special Constable or similar (1 hour)\",\"Value\": 1 }, {\"Id\":\"43\", \"Name\":    \"BeltaTix: Participate in #NextGen initiatives (1 hour)\",\"Value\": 1 }, {\"Id\":\"44\", \"Name\":    \"BeltaTix: Participate in SIG, VB, MMAG, MEMG  or other BeltaTix committee work (1 hour)\",\"Value\": 1 }, {\"Id\":\"45\", \"Name\":    \"BeltaTix: Read the Quarterly BeltaTix magazine & any special editions (1 edition)\",\"Value\": 1 }, {\"Id\":\"46\", \"Name\":    \"BeltaTix: Revalidate to higher grade of organisation membership (1 revalidation)\",\"Value\": 1 }, {\"Id\":\"47\", \"Name\":    \"BeltaTix: Study on a course provided by a BeltaTix Approved Training Provider (1 hour)\",\"Value\": 1 }, {\"Id\":\"48\", \"Name\":    \"BeltaTix: Study on a BeltaTix Amica training course (1 hour)\",\"Value\": 1 }, {\"Id\":\"49\", \"Name\":    \"BeltaTix: Study on a BeltaTix Perpetuity Arc training course (1 hour)\",\"Value\": 1 }, {\"Id\":\"50\", \"Name\":    \"Train as First Aider/ Mental Health First Aider (1 hour)\",\"Value\": 1 }, {\"Id\":\"51\", \"Name\":    \"Undertake security/management research (not for a qualification) (1 hour)\",\"Value\": 1 }, {\"Id\":\"52\", \"Name\":    \"Undertake security/risk assessments as a volunteer (1 assessment)\",\"Value\": 1 }, {\"Id\":\"53\", \"Name\":    \"Win official recognition or award (1 award)\",\"Value\": 1 }, {\"Id\":\"54\", \"Name\":    \"Write / research a presentation  (1 hour)\",\"Value\": 1 }, {\"Id\":\"55\", \"Name\":    \"Write newsletter articles, blogs, web page content  (1 article)\",\"Value\": 1 }, {\"Id\":\"56\", \"Name\":    \"Write personal references/award nominations (1 reference)\",\"Value\": 1 }, {\"Id\":\"57\", \"Name\":    \"Write reference books/papers (1 hour)\",\"Value\": 1 } ]')";
                // Question 28 is a SelectList. Its Options value is a JSON array in which each
                // entry has a string Id, a Name shown to the user and a numeric Value. The whole
                // array is a single SQL literal, so it must contain no unescaped single quote.
                _contentRepository.ExecuteSQLCommand(SQLCreateCPDActivityListFormQuestion);

                string SQLUpdateSyICPDProfessionalForm = "UPDATE Form SET Questions = '[{\"Id\":1},{\"Id\":14},{\"Id\":28},{\"Id\":17},{\"Id\":18},{\"Id\":19},{\"Id\":21 }]' WHERE Id = 7";
                // Form 7's list places the new question 28 third: 1, 14, 28, 17, 18, 19, 21.
                _contentRepository.ExecuteSQLCommand(SQLUpdateSyICPDProfessionalForm);

                string SQLUpdateVersion = "UPDATE Settings SET Value = 12 WHERE Key = 'DataBaseVersion'";
                _contentRepository.ExecuteSQLCommand(SQLUpdateVersion);
                // The next level reads 12. No branch matches 12, so that level reaches the
                // fall-through, clears the flag and returns false.
                ExecuteMigrationScripts();
                return false;
            }
            // This is reached only when no branch matches, which means the newest schema is
            // installed or the version is unknown. Only here, at version 0 and after a failed
            // version 3 step is the in-progress flag cleared.
            Application.Current.Properties["IsDataMigrationInProgress"] = false;
            return false;
        }
    }
}
