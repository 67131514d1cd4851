/*
 * Registers the document-level commands, either as Verb subclasses or as delegates. A delegate
 * registration carries an applicability predicate and a notification, and the Exam_Mode setting
 * switches several of these commands off. NewDocument builds a page sized from the configuration
 * or from the current document, and can copy its settings across. It then replaces the current
 * document or adds a new one alongside it. Save works through a decision tree that covers
 * palettes, worksheet shadow files, exam sequences and the student auto-save options, and falls
 * back to the SaveAs dialog. Every save path ends in SaveFile, which writes the file, clears the
 * changed flag, remembers the file and updates the window title.
 */
using System;
using System.Windows.Forms;
using System.IO;
using System.Linq;
using System.Drawing.Imaging;

namespace Splash.Functions
{
    public static class DocumentVerbs
    {
        public static void RegisterDocumentVerbs()
        {
            Verb.Register(Codes.NewDocument, new NewDocument());
            Verb.Register(Codes.Open, new OpenDocument());
            Verb.Register(Codes.Save, new SaveDocument());
            Verb.Register(Codes.SaveAs, new SaveDocument());
            Verb.Register(Codes.SaveAsSplash2, new SaveDocument());
            Verb.Register(Codes.SaveAsWorksheet, new SaveDocument());
            // The three print codes share PrintDocument and differ only in their Direct and
            // Preview flags.
            Verb.Register(Codes.Print, new PrintDocument { Direct = false });
            Verb.Register(Codes.PrintDirectly, new PrintDocument { Direct = true });
            Verb.Register(Codes.PrintPreview, new PrintDocument { Preview = true });
            Verb.Register(Codes.ExportEMF, new ExportEMF());
            Verb.Register(Codes.ExportSVG, new ExportSVG());
            // The image exports are one class, set up with a label and the ImageFormat to encode
            // with.
            Verb.Register(Codes.ExportJPEG, new ExportImage { extension = "JPEG", format = ImageFormat.Jpeg });
            Verb.Register(Codes.ExportPNG, new ExportImage { extension = "PNG", format = ImageFormat.Png });
            Verb.Register(Codes.ExportPageAsDocument, new ExportPageAsDocument());
            Verb.Register(Codes.ImportImage, new ImportImage());
            Verb.Register(Codes.Quit, delegate (ClickPosition.Sources source, EditableView view, Transaction transaction)
            {
                // The application closes only if CheckDiscard allows it; otherwise the document
                // stays open.
                if (Globals.WindowsRoot.Editor.CheckDiscard(Globals.Root.CurrentDocument))
                    Globals.WindowsRoot.CloseApplication();
            }, true, view => !Globals.Root.CurrentConfig.ReadBoolean("Exam_Mode", false), Globals.Notifications.Invalid);
            Verb.Register(Codes.CloseDocument, new CloseDocument());
            // Delta gives the step through the open documents: +1 for next, -1 for previous.
            Verb.Register(Codes.NextDocument, new IterateDocument { Delta = 1 });
            Verb.Register(Codes.PreviousDocument, new IterateDocument { Delta = -1 });
            Verb.Register(Codes.SaveIntoMenu, new SaveIntoMenu());
            // ExportPDF is built with false for ExportPDF and with true for the ExportPagePDF
            // code.
            Verb.Register(Codes.ExportPDF, new ExportPDF(false));
            Verb.Register(Codes.ExportPagePDF, new ExportPDF(true));
            Verb.Register(Codes.WorksheetWizard, new WorksheetWizard());
            // Available only to a teacher holding at least a Branded licence, and never while the
            // document IsPaletteWithin.
            Verb.Register(Codes.WorksheetInfo, delegate(ClickPosition.Sources source,EditableView pnlView,Transaction tx)
            {
                frmWorksheetInfo.Display();
            },
                      true, view => Globals.Root.User == Users.Teacher && Licence.CurrentLevel >= LicenceBlock.Levels.PowerUser && !Globals.Root.CurrentDocument.IsPaletteWithin, Globals.Notifications.SettingsChanged).MightOpenDialogValue = true;

            Verb.Register(Codes.Start, delegate (ClickPosition.Sources source, EditableView pnlView, Transaction tx)
            {
                Globals.WindowsRoot.Editor.DoStartVerb();
            }, true, view => !Globals.Root.CurrentConfig.ReadBoolean("Exam_Mode", false), Globals.Notifications.Invalid).MightOpenDialogValue = true;

            Verb.Register(Codes.ImportImageLibrary, delegate (ClickPosition.Sources source, EditableView pnlView, Transaction tx)
            {
                var oStream = frmImageLibrary.Display();
                // The image is imported only when the library dialog returns a stream.
                if (oStream != null) pnlView.ImportImage(oStream);

            }, true, View => !Activities.IsPDFImport, Globals.Notifications.Invalid);

            Verb.Register(Codes.UserUser, new UserUser());
            Verb.Register(Codes.UserTeacher, new UserTeacher());

            Verb.Register(Codes.AddToPalette, new AddShapeToPalette());

            Verb.Register(Codes.ClearDefaultStyles, delegate (ClickPosition.Sources source, EditableView pnlView, Transaction tx)
            {
                // Applicable while either the current document or the user configuration's
                // document has an initial line style.
                frmClearStyles.Display(Globals.Root.CurrentDocument, tx);
            }, true, pnlView => (Globals.Root.CurrentDocument.InitialLineStyle != null || Config.UserUser.Document.InitialLineStyle != null) && !Globals.Root.CurrentDocument.IsPaletteWithin, Globals.Notifications.VerbApplicabilityChanged);

            Verb.Register(Codes.ToggleInstructions, delegate (ClickPosition.Sources source, EditableView pnlView, Transaction tx)
            {
                // In exam mode this always sets Instructions to false, so the toggle can only hide
                // them there.
                Globals.WindowsRoot.Editor.Instructions = !Globals.WindowsRoot.Editor.Instructions&&!Globals.Root.CurrentConfig.ReadBoolean("Exam_Mode", false);
            }, true, pnlView => Globals.WindowsRoot.Editor.InstructionsAvailable, Globals.Notifications.VerbApplicabilityChanged);

            Verb.Register(Codes.ToggleTransformCopyMove, delegate (ClickPosition.Sources source, EditableView pnlView, Transaction tx)
            {
                // Flips the global CopyMode. The command applies only while the effective tool
                // belongs to the Transformation class.
                Globals.WindowsRoot.WindowsEditor.SetCopyMoveMode(!Transformation.CopyMode);
            }, true, pnlView => Shape.GetClass(pnlView.EffectiveTool) == Shape.Classes.Transformation, Globals.Notifications.VerbApplicabilityChanged);

            Verb.Register(Codes.ShowActivitySelection, delegate (ClickPosition.Sources source, EditableView pnlView, Transaction tx)
            {
                // Nothing happens if there is no editor.
                Globals.Root.Editor?.ShowActivitySelector();
            }
                 , true);
        }
    }

    public class NewDocument : Verb
    {
        public override void Trigger(ClickPosition.Sources source, EditableView pnlView, Transaction transaction)
        {
            var document = new Document(false);
            // The configured page size is applied first, as the fallback when there is no current
            // document or a PDF import is running.
            document.Page(0).SetSize(Globals.Root.CurrentConfig.ReadSize("Page_Size", Config.Page_Size_Default), 7);
            if ((Action.CurrentDocument != null) && !Activities.IsPDFImport)
            {
                // we're overwriting these, unlike the InitialStyles.
                // additionally, page size is more visible and less likely to be an error than styles
                document.ActivityID = Action.CurrentDocument.ActivityID;
                // Copies the activity and the page size and margin from the current document,
                // overwriting the configured size set above.
                document.Page(0).SetSize(Action.CurrentDocument.Page(0).PhysicalSize, Action.CurrentDocument.Page(0).Margin);
            }
            document.SetDefaultGridAndSnapFromActivity();

            // True when either the user settings or the both-settings hold at least one key or
            // palette shape. Only then is the user asked about copying.
            var oCopySettings = Action.CurrentDocument != null && ((Action.CurrentDocument.UserSettings != null && (Action.CurrentDocument.UserSettings.Keys.Any() || Action.CurrentDocument.UserSettings.PaletteShapes.Count > 0))
                                || (Action.CurrentDocument.BothSettings != null && (Action.CurrentDocument.BothSettings.Keys.Any() || Action.CurrentDocument.BothSettings.PaletteShapes.Count > 0)));

            if (oCopySettings && !Activities.IsPDFImport && PlatformUtilities.QuestionBox(Strings.Item("NewDocument_CopySettings"), System.Windows.Forms.MessageBoxButtons.YesNo) == System.Windows.Forms.DialogResult.Yes)
            {
                var oTx = new Transaction();

                if (Action.CurrentDocument.UserSettings != null)
                {
                    // Duplicate-depth copies, so the new document does not share settings objects
                    // with the old one.
                    document.GetCreateUserSettings(oTx).CopyFrom(Action.CurrentDocument.UserSettings, Datum.CopyDepth.Duplicate, Mapping.Ignore);
                }
                if (Action.CurrentDocument.BothSettings != null)
                {
                    document.GetCreateBothSettings(oTx).CopyFrom(Action.CurrentDocument.BothSettings, Datum.CopyDepth.Duplicate, Mapping.Ignore);
                }
            }

            // When Multiple_Documents is on and the current document has content, the new document
            // opens alongside it. An empty current document is always replaced.
            if (Globals.Root.CurrentConfig.ReadBoolean("Multiple_Documents", false) && Action.CurrentDocument != null && !Action.CurrentDocument.IsEmpty)
            {
                Globals.Root.AddNewDocument(document);
            }
            else
            {
                // If this isn't cancelled, the prompt in the old document will be "Don't save changes to document" which is misleadding in the context of a new document being created.
                if (!Globals.WindowsRoot.Editor.CheckDiscardCurrent(false)) return;
                // Returning after a refused discard leaves the current document in place and
                // NextUntitledIndex unchanged.
                Globals.Root.CurrentDocument = document;
            }

            // Advanced only once a document has actually been created or added.
            Document.NextUntitledIndex++;
        }

        public override bool IsApplicable2(EditableView pnlView)
        {
            return !Globals.Root.CurrentConfig.ReadBoolean("Exam_Mode", false)&&!Activities.IsPDFImport;
        }
    }

    public class OpenDocument : Verb
    {
        public override void Trigger(ClickPosition.Sources source, EditableView pnlView, Transaction transaction)
        {
            // Any operation still in progress in the view is concluded before the dialog opens.
            // The view may be null.
            pnlView?.ConcludeOngoing(false);

            var oFilename = FileDialog.ShowOpen(FileDialog.Context.Document, Document.LoadFilter, "");
            if (string.IsNullOrEmpty(oFilename)) return;

            // The extension is compared case-insensitively, so ".PDF" also opens the import wizard
            // instead of loading a document.
            if (Path.GetExtension(oFilename).ToLowerInvariant() == ".pdf")
            {
                // Display PDF import wizard
                frmWizard.Display(new WizardBackFileState(oFilename));
            }
            else
                Globals.WindowsRoot.OpenFile(oFilename, true, false);
        }

        public override bool MightOpenModalDialog => true;

        public override bool IsApplicable2(EditableView pnlView)
        {
            return !Globals.Root.CurrentConfig.ReadBoolean("Exam_Mode", false);
        }
    }

    #region SaveDocument class
    class SaveDocument : Verb
    {
        public override void Trigger(ClickPosition.Sources source, EditableView pnlView, Transaction transaction)
        {
            // Plain Save, the default case, may still fall through to SaveAs when there is no
            // usable filename.
            switch (this.Code)
            {
                case Codes.SaveAs:
                    SaveAs(false, pnlView);
                    break;
                case Codes.SaveAsWorksheet:
                    SaveAs(true, pnlView);
                    break;
                case Codes.SaveAsSplash2:
                    SaveAs(false, pnlView, true);
                    break;
                default:
                    Save(pnlView);
                    break;
            }
        }

        public static void Save(EditableView pnlView)
        {
            // Palette documents are never saved from here; the user gets a message instead.
            if (Action.CurrentDocument.IsPaletteWithin)
                PlatformUtilities.Message("Cannot_Save_Palette");
            else
            {
                // The branches below run when the document either has no filename or must not
                // overwrite the file it came from.
                if (Action.CurrentDocument.NoSaveOverOriginalFile || string.IsNullOrEmpty(Action.CurrentDocument.Filename))
                {
                    if (Action.CurrentDocument.DerivedFromWorksheet && string.IsNullOrEmpty(Action.CurrentDocument.Filename) && Globals.Root.User == Users.Student)
                    {
                        // For example, a student's unsaved worksheet-derived document, with
                        // Save_ShadowWorksheet on, is saved to that user's shadow file for the
                        // original worksheet ID.
                        if (Globals.Root.CurrentConfig.ReadBoolean("Save_ShadowWorksheet", false) ||
                            Action.Editor.IsDocumentSequence)
                        {
                            Action.CurrentDocument.Filename = Globals.Root.CurrentUserShadowWorksheetFile(Action.CurrentDocument.OriginalWorksheetIndex.ID);
                            SaveFile(pnlView);
                            // Have to fire anyway
                            Action.CurrentDocument.OriginalWorksheetIndex.OnShadowFileChanged();
                            return;
                        }
                    }

                    if (Action.CurrentDocument.NoSaveOverOriginalFile && Action.Editor.IsDocumentSequence)
                    {
                        // change the name for the exam procedure
                        string oFilename = Action.CurrentDocument.Filename.Substring(0, Action.CurrentDocument.Filename.Length - ".splat".Length) + "_" + Profile.CurrentUserProfile.Name + ".splash";
                        // The menu item is looked up by the old filename, so this must happen
                        // before Filename is reassigned.
                        var oItem = Action.Editor.SequencePage.Items.OfType<StartUserFile>().FirstOrDefault(X=>X.File==Action.CurrentDocument.Filename);
                        if (oItem == null)
                        {
                            // A missing menu item is only logged, and the document is still saved
                            // under the new name.
                            PlatformUtilities.LogSubError("Cannot substitute filename of splat file in menu for: " + Action.CurrentDocument.Filename, true, false, false);
                        }
                        Action.CurrentDocument.Filename = oFilename;
                        SaveFile(pnlView);

                        if (oItem != null)
                        {
                            // Points the sequence menu entry at the renamed file so it opens the
                            // student's copy.
                            oItem.ChangeFile(oFilename);
                        }
                    }
                    else
                    {
                        if (Globals.Root.User == Users.Student)
                        {
                            if (Config.UserUser.SaveOption == Config.SaveOptions.AutoFolder)
                            {
                                var oFolder = Config.UserUser.SaveAutoPath;
                                // The callback reports whether a candidate name is already taken
                                // by a .splash file in the auto folder. GetUserAutoFilename uses
                                // it to choose a free name.
                                var oFilename = Action.CurrentDocument.GetUserAutoFilename((f) =>
                                {
                                    return File.Exists(Path.Combine(oFolder, f.ToString()) + ".splash");
                                });
                                Action.CurrentDocument.Filename = Path.Combine(oFolder, oFilename) + ".splash";
                                SaveFile(pnlView);
                            }
                            else if (Config.UserUser.SaveOption == Config.SaveOptions.AutoMenu)
                            {
                                var oStartPath = Config.UserUser.SaveAutoPath;
                                // If the configured menu path cannot be resolved, nothing is saved
                                // and no message is shown.
                                StartPage oStart = (StartPage)Profile.CurrentUserProfile.FindStartItemFromPath(oStartPath, true);
                                if (oStart != null)
                                {
                                    var oFolder = Globals.Root.StartPageFolder(oStart, true);
                                    var oFilename = Action.CurrentDocument.GetUserAutoFilename((filename) =>
                                    {
                                        // In menu mode, a name is taken when a menu item has the
                                        // same text, compared case-insensitively.
                                        return oStart.Items.Any(existing => string.Compare(filename, existing.Text, true) == 0);
                                    });

                                    // Save
                                    Action.CurrentDocument.Filename = Path.Combine(oFolder, oFilename) + ".splash";
                                    SaveFile(pnlView);

                                    // Reference in menu
                                    var oStartFile = new StartUserFile("", oStart, null);
                                    oStartFile.Text = oFilename;
                                    oStart.Items.Add(oStartFile);
                                }
                            }
                            else
                                SaveAs(false, pnlView);
                        }
                        else
                            SaveAs(false, pnlView);
                    }
                }
                else SaveFile(pnlView);
            }
        }

        public static void SaveAs(bool worksheet, EditableView pnlView, bool asV2=false)
        {
            // Both the file filter and the suggested name follow the worksheet flag, using .splat
            // for worksheets and .splash otherwise.
            var oFile = FileDialog.ShowSave(FileDialog.Context.Document, worksheet ? "Splash! Worksheet|*.splat" : "Splash!|*.splash", System.IO.Path.GetFileName(Action.CurrentDocument.FilenameWithExtension(worksheet ? ".splat" : ".splash")));

            if (string.IsNullOrEmpty(oFile)) return;

            // The filename is only updated for documents that are not palettes.
            if (!Action.CurrentDocument.IsPaletteWithin) Action.CurrentDocument.Filename = oFile;
            Action.CurrentDocument.DisplayName = "";
            SaveFile(pnlView, asV2);
        }

        public static void SaveFile(EditableView pnlView,bool asV2=false)
        {
            // Concludes any ongoing edit first, so its result is part of the saved file.
            pnlView.ConcludeOngoing(false);

            try
            {
                Action.CurrentDocument.Save(asV2);
            }
            catch (Exception x) when (!Globals.Root.IsDebug)
            {
                MessageBox.Show(Strings.Item("Save_Failed").Replace("%0", x.Message), Strings.Item("App"), MessageBoxButtons.OK, MessageBoxIcon.Hand);
                // On failure the method returns early, so the document stays marked as changed and
                // is not added to the remembered files.
                return;
            }

            Action.CurrentDocument.Changed = false;
            // Records the file together with the page currently shown.
            Profile.CurrentUserProfile.RememberFile(Action.CurrentDocument.Filename, Action.CurrentPageIndex);

            Action.Editor.SetWindowTitle();
        }

        public override bool IsApplicable2(EditableView pnlView)
        {
            return !Action.CurrentDocument.IsPaletteWithin && !Activities.IsPDFImport;
        }

        public override bool MightOpenModalDialog => true;

        public override bool UseOperationLogic => true;
    }
    #endregion

    #region SaveIntoMenu class

    internal class SaveIntoMenu : Verb
    {
        public override void Trigger(ClickPosition.Sources source, EditableView pnlView, Transaction transaction)
        {
            // The dialog returns a menu folder path and a file name joined together, or an empty
            // result if cancelled.
            var oFile = frmChooseMenuFolder.Display(frmChooseMenuFolder.Modes.FolderAndFilename);
            if (string.IsNullOrEmpty(oFile)) return;
            StartPage oFolder = (StartPage)Profile.CurrentUserProfile.FindStartItemFromPath(Path.GetDirectoryName(oFile), true);
            var oFilename = Path.GetFileName(oFile);
            // The menu entry keeps the name exactly as typed.
            var oItem=new StartUserFile("",oFolder, null) { Text = oFilename };

            // Only the file on disk has invalid filename characters replaced by '-'. For example,
            // "what?" is saved as "what-.splash", while the menu still shows "what?".
            Action.CurrentDocument.Filename = Globals.Root.StartPageFolder(oFolder, true) + Path.DirectorySeparatorChar + Extensions.ReplaceCharacters(oFilename,Path.GetInvalidFileNameChars(),'-') + ".splash";
            SaveDocument.SaveFile(pnlView);

            // The item is added to the folder after SaveFile has run.
            oFolder.Items.Add(oItem);
        }

        public override bool IsApplicable2(EditableView pnlView)
        {
            return !Action.CurrentDocument.IsPaletteWithin && !Activities.IsPDFImport;
        }

        public override bool MightOpenModalDialog => true;
        public override bool UseOperationLogic => true;
    }
    #endregion
}
