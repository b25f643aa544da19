/*
 * Holds one instance of each of the seven flow-screen forms and hands them out by a short,
 * case-insensitive name. All the forms are created once, when the collection is built, so every
 * lookup for the same name returns the same form object rather than a new one.
 */
using System;
using Evritra.EvritraPatchUtility.Core;
using Evritra.EvritraPatchUtility.Gui.FlowScreens;


namespace Evritra.EvritraPatchUtility
{
    internal class ChildFormCollection
    {
        /// <summary>
        /// The array and the named fields refer to the same seven instances. The field initializers
        /// run before the constructor body, so every entry is already set when the array is filled.
        /// </summary>
        ChildFormBase[] childForms;
        PreNotificationForm preNotificationForm = new PreNotificationForm();
        SearchingPatchForm searchingPatchForm = new SearchingPatchForm();
        NotificationForm notificationForm = new NotificationForm();
        DownloadPatchForm downloadPatchForm = new DownloadPatchForm();
        InstallPatchForm installPatchForm = new InstallPatchForm();
        ResultSuccessForm resultSuccessForm = new ResultSuccessForm();
        ResultFailForm resultFailForm = new ResultFailForm();

        public ChildFormCollection()
        {
            childForms = new ChildFormBase[] { preNotificationForm, searchingPatchForm, notificationForm, downloadPatchForm, installPatchForm, resultSuccessForm, resultFailForm };
        }

        /// <summary>
        /// The name is trimmed and upper-cased before the switch, so " download " and "Download"
        /// both return the download form. An unknown name returns null, and a null name throws from
        /// Trim.
        /// </summary>
        public ChildFormBase this[string name]
        {
            get
            {
                ChildFormBase frm = null;
                switch (name.Trim().ToUpper())
                {
                    case "PRENOTIFICATION":
                        frm = preNotificationForm;
                        break;
                    case "SEARCH":
                        frm = searchingPatchForm;
                        break;
                    case "NOTIFICATION":
                        frm = notificationForm;
                        break;
                    case "DOWNLOAD":
                        frm = downloadPatchForm;
                        break;
                    case "INSTALL":
                        frm = installPatchForm;
                        break;
                    case "RESULTSUCCESS":
                        frm = resultSuccessForm;
                        break;
                    case "RESULTFAIL":
                        frm = resultFailForm;
                        break;
                }
                return frm;
            }
        }
    }
}
