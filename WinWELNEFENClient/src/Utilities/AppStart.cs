/*
 * Puts the local database, cache folders and stored settings into a usable state before any window
 * opens. It first creates the database schema or updates an existing one. If the PC is marked
 * disconnected and has not chosen to browse offline, it deletes the cached contact images,
 * attachment folders, database folder and application data folder, then recreates the schema. Next
 * it recreates any missing cache folder and writes defaults for server, provisioning, port, SSL,
 * address book, attachment path, flag and notification settings that are absent or empty; each
 * default is persisted by its own Save call. The returned flag tells the caller whether a
 * disconnected PC browses offline.
 */
using System;
using System.IO;
using System.Reflection;
using WinWELNEFENCommon.Utilities;
using WinWELNEFENDataLibrary.DataLayer;
using WinWELNEFENDataLibrary.Models;

namespace WinWELNEFENClient.Utilities
{
    /// <summary>
    /// The start-up work of App.InitWELNEFENApp that needs no window: the database, the wipe of a
    /// disconnected PC, the cached folders, the server settings and the default settings.
    /// </summary>
    public static class AppStart
    {
        /// <summary>
        /// Returns true when the PC is disconnected and browses offline.
        /// </summary>
        public static bool InitDatabaseAndSettings(bool isQaServer)
        {
            // Stays false unless the disconnected, browse-offline case below sets it.
            bool browseOffline = false;

            //check for database ,if exists run the application else create new database.

            if (!DBManager.IsDatabaseExists())
            {
                // A missing database gets a full schema; an existing one goes to UpdateSchema only
                // when IsDBSchemaDifferent reports a difference.
                DBManager.CreateSchema();
            }
            else
            {
                if(DBManager.IsDBSchemaDifferent())
                    DBManager.UpdateSchema();
            }


            // Flags are stored as strings and compared exactly, so only the lowercase text "true"
            // counts as set.
            if (UserSettings.IsDeviceDisconnected == "true")
            {
                // The two BROWSEOFFLINE checks exclude each other; if the key is missing or holds
                // any other text, neither runs, the data is kept, and false is returned.
                if (CommandManager.IsSettingsExisits("BROWSEOFFLINE") && UserSettings.BrowseOffline == "true")
                {
                    browseOffline = true;
                }

                // Only this branch wipes local data, and only for a disconnected PC whose
                // browse-offline setting is exactly "false".
                if (CommandManager.IsSettingsExisits("BROWSEOFFLINE") && UserSettings.BrowseOffline == "false")
                {
                    // Each folder is deleted recursively inside its own try/catch, so a locked
                    // file is logged and the wipe continues with the next folder.
                    var folderPath = System.Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData).ToString() + @"\Dalradex\WinWELNEFENClient\ContactImages";
                    if (Directory.Exists(folderPath))
                    {
                        try
                        {
                            Directory.Delete(folderPath, true);
                        }
                        catch (Exception ex)
                        {
                            // All delete failures share this log text, so the exception message is
                            // the only way to tell which folder failed.
                            Logger.Log(new LogEntry("Unable to Delete Folder : " + ex.Message + "StackTrace" + ex.StackTrace));
                        }

                    }


                    folderPath = System.Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData).ToString() + @"\Dalradex\WinWELNEFENClient\Messages\Attachments\Thumbnails";
                    if (Directory.Exists(folderPath))
                    {
                        try
                        {
                            Directory.Delete(folderPath, true);
                        }
                        catch (Exception ex)
                        {
                            Logger.Log(new LogEntry("Unable to Delete Folder : " + ex.Message + "StackTrace" + ex.StackTrace));
                        }

                    }

                    folderPath = System.Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData).ToString() + @"\Dalradex\WinWELNEFENClient\Messages\Attachments\Images";
                    if (Directory.Exists(folderPath))
                    {
                        try
                        {
                            Directory.Delete(folderPath, true);
                        }
                        catch (Exception ex)
                        {
                            Logger.Log(new LogEntry("Unable to Delete Folder : " + ex.Message + "StackTrace" + ex.StackTrace));
                        }

                    }

                    folderPath = System.Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData).ToString() + @"\Dalradex\WinWELNEFENClient\Messages\Attachments\Video";
                    if (Directory.Exists(folderPath))
                    {
                        try
                        {
                            Directory.Delete(folderPath, true);
                        }
                        catch (Exception ex)
                        {
                            Logger.Log(new LogEntry("Unable to Delete Folder : " + ex.Message + "StackTrace" + ex.StackTrace));
                        }

                    }


                    folderPath = System.Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData).ToString() + @"\Dalradex\WinWELNEFENClient\Messages\Attachments\Audio";
                    if (Directory.Exists(folderPath))
                    {
                        try
                        {
                            Directory.Delete(folderPath, true);
                        }
                        catch (Exception ex)
                        {
                            Logger.Log(new LogEntry("Unable to Delete Folder : " + ex.Message + "StackTrace" + ex.StackTrace));
                        }

                    }



                    folderPath = System.Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData).ToString() + @"\Dalradex\WinWELNEFENClient\Messages\Attachments\Link";
                    if (Directory.Exists(folderPath))
                    {
                        try
                        {
                            Directory.Delete(folderPath, true);
                        }
                        catch (Exception ex)
                        {
                            Logger.Log(new LogEntry("Unable to Delete Folder : " + ex.Message + "StackTrace" + ex.StackTrace));
                        }

                    }


                    folderPath = System.Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData).ToString() + @"\Dalradex\WinWELNEFENClient\Messages\Attachments\vCard";
                    if (Directory.Exists(folderPath))
                    {
                        try
                        {
                            Directory.Delete(folderPath, true);
                        }
                        catch (Exception ex)
                        {
                            Logger.Log(new LogEntry("Unable to Delete Folder : " + ex.Message + "StackTrace" + ex.StackTrace));
                        }

                    }

                    folderPath = System.Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData).ToString() + @"\Dalradex\WinWELNEFENClient\Messages\Attachments\Temp";
                    if (Directory.Exists(folderPath))
                    {
                        try
                        {
                            Directory.Delete(folderPath, true);
                        }
                        catch (Exception ex)
                        {
                            Logger.Log(new LogEntry("Unable to Delete Folder : " + ex.Message + "StackTrace" + ex.StackTrace));
                        }


                    }

                    folderPath = System.Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData).ToString() + @"\Dalradex\WinWELNEFENClient\Messages\Attachments\Temp";
                    if (Directory.Exists(folderPath))
                    {
                        try
                        {
                            Directory.Delete(folderPath, true);
                        }
                        catch (Exception ex)
                        {
                            Logger.Log(new LogEntry("Unable to Delete Folder : " + ex.Message + "StackTrace" + ex.StackTrace));
                        }


                    }

                    // The database folder comes from DBManager's path, not from the application
                    // data path built above.
                    folderPath = Path.GetDirectoryName(DBManager.GetDbPath());
                    if (Directory.Exists(folderPath))
                    {
                        try
                        {
                            // If this delete fails, the catch logs it and the table clearing below
                            // still runs.
                            Directory.Delete(folderPath, true);
                        }
                        catch (Exception ex)
                        {
                            Logger.Log(new LogEntry("Unable to Delete Folder : " + ex.Message + "StackTrace" + ex.StackTrace));
                        }

                        try
                        {
                            // Tables are cleared only when the database file survived its folder's
                            // delete (a file still in use), so its data goes either way.
                            if (DBManager.IsDatabaseExists())
                            {
                                DBManager.DeleteAllDataFromAllTables();
                            }
                        }
                        catch (Exception ex)
                        {
                            Logger.Log(new LogEntry("Unable to Delete Folder : " + ex.Message + "StackTrace" + ex.StackTrace));
                        }


                    }

                    // The application data folder goes last, which also removes the subfolders
                    // emptied above together with any other files under it.
                    folderPath = System.Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData).ToString() + @"\Dalradex\WinWELNEFENClient";
                    if (Directory.Exists(folderPath))
                    {
                        try
                        {
                            Directory.Delete(folderPath, true);
                        }
                        catch (Exception ex)
                        {
                            Logger.Log(new LogEntry("Unable to Delete Folder : " + ex.Message + "StackTrace" + ex.StackTrace));
                        }


                    }

                    // The wipe can remove the database, so a new empty schema is created here; a
                    // failure is logged and start-up continues.
                    try
                    {
                        if (!DBManager.IsDatabaseExists())
                        {
                            DBManager.CreateSchema();
                        }
                    }
                    catch (Exception ex)
                    {
                        Logger.Log(new LogEntry("CreateSchema : " + ex.Message + "StackTrace" + ex.StackTrace));
                    }



                }
            }


            // This runs on every start, wipe or not, and recreates any missing cache folder;
            // CreateDirectory also creates missing parents such as Messages\Attachments.
            var folderPath1 = System.Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData).ToString() + @"\Dalradex\WinWELNEFENClient\ContactImages";
            if (!Directory.Exists(folderPath1))
            {
                Directory.CreateDirectory(folderPath1);

            }

            folderPath1 = System.Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData).ToString() + @"\Dalradex\WinWELNEFENClient\Messages\Attachments\Thumbnails";
            if (!Directory.Exists(folderPath1))
            {
                Directory.CreateDirectory(folderPath1);

            }

            folderPath1 = System.Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData).ToString() + @"\Dalradex\WinWELNEFENClient\Messages\Attachments\Images";
            if (!Directory.Exists(folderPath1))
            {
                Directory.CreateDirectory(folderPath1);

            }

            folderPath1 = System.Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData).ToString() + @"\Dalradex\WinWELNEFENClient\Messages\Attachments\Video";
            if (!Directory.Exists(folderPath1))
            {
                Directory.CreateDirectory(folderPath1);

            }

            folderPath1 = System.Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData).ToString() + @"\Dalradex\WinWELNEFENClient\Messages\Attachments\Audio";
            if (!Directory.Exists(folderPath1))
            {
                Directory.CreateDirectory(folderPath1);

            }

            folderPath1 = System.Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData).ToString() + @"\Dalradex\WinWELNEFENClient\Messages\Attachments\Link";
            if (!Directory.Exists(folderPath1))
            {
                Directory.CreateDirectory(folderPath1);

            }

            folderPath1 = System.Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData).ToString() + @"\Dalradex\WinWELNEFENClient\Messages\Attachments\vCard";
            if (!Directory.Exists(folderPath1))
            {
                Directory.CreateDirectory(folderPath1);

            }

            folderPath1 = System.Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData).ToString() + @"\Dalradex\WinWELNEFENClient\Messages\Attachments\Temp";
            if (!Directory.Exists(folderPath1))
            {
                Directory.CreateDirectory(folderPath1);

            }

            if (string.IsNullOrEmpty(UserSettings.ServerURL) || (UserSettings.ServerURL != "messages.carrier.example") || (UserSettings.ServerURL != "qa.carrier.example"))
            {
                // isQaServer picks the QA host; otherwise the production host is stored, and the
                // choice is saved.
                if (!isQaServer)
                {
                    UserSettings.ServerURL = "messages.carrier.example";
                }
                else
                {
                    UserSettings.ServerURL = "qa.carrier.example";
                }

                UserSettings.SaveServerURLSettings();
            }

            if (string.IsNullOrEmpty(UserSettings.ProvisionURL) || (UserSettings.ProvisionURL != "services.carrier.example") || (UserSettings.ProvisionURL != "qa.carrier.example"))
            {
                // The provisioning host follows the same choice, the QA host or the production
                // services host.
                if (!isQaServer)
                {
                    UserSettings.ProvisionURL = "services.carrier.example";
                }
                else
                {
                    UserSettings.ProvisionURL = "qa.carrier.example";
                }
                UserSettings.SaveProvisionURLSettings();
            }

            // The port is filled only when empty, so a stored port is kept: 993 outside QA, 8143
            // for QA.
            if (string.IsNullOrEmpty(UserSettings.ServerPort))
            {
                if (!isQaServer)
                {
                    UserSettings.ServerPort = "993";
                }
                else
                {
                    UserSettings.ServerPort = "8143";
                }
                UserSettings.SaveServerPortSettings();
            }

            // SSL is on outside QA and off for QA, and it is written only when the key is absent,
            // so changing isQaServer later leaves a stored value alone.
            if (!CommandManager.IsSettingsExisits("ENABLESSL"))
            {
                if (!isQaServer)
                {
                    UserSettings.EnableSSLKeyValue = "true";
                }
                else
                {
                    UserSettings.EnableSSLKeyValue = "false";
                }
                UserSettings.SaveEnableSSLSettings();
            }
            // The address book host has a single default for both QA and production, written only
            // when the setting is empty.
            if (string.IsNullOrEmpty(UserSettings.AddressBookServerURL))
            {
                UserSettings.AddressBookServerURL = "ab.carrier.example";
                UserSettings.SaveAddressBookServerURLSettings();
            }

            // The default attachment root is the Messages\Attachments folder that holds the cache
            // folders created above.
            if (string.IsNullOrEmpty(UserSettings.RootAttachmentPath))
            {
                UserSettings.RootAttachmentPath = System.Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData).ToString()+@"\Dalradex\WinWELNEFENClient\Messages\Attachments";
                UserSettings.SaveRootAttachmentPathSettings();
            }

            // Writing "false" when the key is absent gives the disconnect check at the top of the
            // next start a defined value.
            if (!CommandManager.IsSettingsExisits("ISDEVICEDISCONNECTED"))
            {
                UserSettings.IsDeviceDisconnected = "false";
                UserSettings.SaveIsDeviceDisconnectedSettings();
            }

            // BROWSEOFFLINE starts as "false", so a device later marked disconnected takes the
            // wipe branch until this value is changed to "true".
            if (!CommandManager.IsSettingsExisits("BROWSEOFFLINE"))
            {
                UserSettings.BrowseOffline = "false";
                UserSettings.SaveBrowseOfflineSettings();
            }


            // Each setting in this group is written only when its key does not exist, so choices
            // saved earlier survive restarts: notifications on, both sounds off.
            if (!CommandManager.IsSettingsExisits("ISNOTIFICATIONON"))
            {
                UserSettings.IsNotificationOn = "true";
                UserSettings.SaveIsNotificationOnSettings();
            }

            if (!CommandManager.IsSettingsExisits("ISRECEIVEMSGSOUNDON"))
            {
                UserSettings.IsReceiveMsgSoundOn = "false";
                UserSettings.SaveIsReceiveMsgSoundOnSettings();
            }
            if (!CommandManager.IsSettingsExisits("ISSENDMSGSOUNDON"))
            {
                UserSettings.IsSendMsgSoundOn = "false";
                UserSettings.SaveIsSendMsgSoundOnSettings();
            }

            // Signature starts off, with empty signature text stored under its own key.
            if (!CommandManager.IsSettingsExisits("ISSIGNATUREON"))
            {
                UserSettings.IsSignatureOn = "false"; ;
                UserSettings.SaveIsSignatureOnSettings();
            }

            if (!CommandManager.IsSettingsExisits("SIGNATUREMSG"))
            {
                UserSettings.SignatureMsg = string.Empty;
                UserSettings.SaveSignatureMsgSettings();
            }


            // Both update times start as empty strings when their keys are missing.
            if (!CommandManager.IsSettingsExisits("ADDRESSBOOKLASTUPDATEDATETIME"))
            {
                UserSettings.AddressBookLastUpdateDateTime = string.Empty;
                UserSettings.SaveAddressBookLastUpdatDateTimeSettings();
            }

            if (!CommandManager.IsSettingsExisits("LASTCHECKUPDATEDATETIME"))
            {
                UserSettings.LastCheckUpdateDateTime = string.Empty;
                UserSettings.SaveLastCheckUpdateDateTime();
            }

            // Unlike the string flags above, this setting is a bool.
            if (!CommandManager.IsSettingsExisits("DONOTSHOWBUAMESSAGE"))
            {
                UserSettings.DoNotShowBUAMessage = false;
                UserSettings.SaveDoNotShowBUAMessage();
            }

            // On the first run, or whenever the running assembly's version differs from the stored
            // one, the stored address book update time is cleared and the current version is
            // recorded.
            if(!CommandManager.IsSettingsExisits("CURRRENTAPPVERSION"))
            {
                UserSettings.CurrentAppVersion = Assembly.GetExecutingAssembly().GetName().Version.ToString();
                UserSettings.AddressBookLastUpdateDateTime = string.Empty;
                UserSettings.SaveAddressBookLastUpdatDateTimeSettings();
            }
            else
            {
                // The comparison is on the full version string, so a change in any of its parts
                // clears the address book time.
                if(UserSettings.CurrentAppVersion != Assembly.GetExecutingAssembly().GetName().Version.ToString())
                {
                    UserSettings.AddressBookLastUpdateDateTime = string.Empty;
                    UserSettings.SaveAddressBookLastUpdatDateTimeSettings();
                    UserSettings.CurrentAppVersion = Assembly.GetExecutingAssembly().GetName().Version.ToString();
                }
            }
            // True only for a disconnected PC whose BROWSEOFFLINE is "true"; the wipe branch and a
            // connected PC both return false.
            return browseOffline;
        }
    }
}
