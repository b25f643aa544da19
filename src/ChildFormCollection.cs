using System;
using Evritra.EvritraPatchUtility.Core;
using Evritra.EvritraPatchUtility.Gui.FlowScreens;


namespace Evritra.EvritraPatchUtility
{
    internal class ChildFormCollection
    {
        ChildFormBase[] childForms;
        PreNotificationForm form1 = new PreNotificationForm();
        SearchingPatchForm form2 = new SearchingPatchForm();
        NotificationForm form3 = new NotificationForm();
        DownloadPatchForm form4 = new DownloadPatchForm();
        InstallPatchForm form5 = new InstallPatchForm();
        ResultSuccessForm form6 = new ResultSuccessForm();
        ResultFailForm form7 = new ResultFailForm();

        public ChildFormCollection()
        {
            childForms = new ChildFormBase[] { form1, form2, form3, form4, form5, form6, form7 };
        }

        public ChildFormBase this[string name]
        {
            get
            {
                ChildFormBase frm = null;
                switch (name.Trim().ToUpper())
                {
                    case "PRENOTIFICATION":
                        frm = form1;
                        break;
                    case "SEARCH":
                        frm = form2;
                        break;
                    case "NOTIFICATION":
                        frm = form3;
                        break;
                    case "DOWNLOAD":
                        frm = form4;
                        break;
                    case "INSTALL":
                        frm = form5;
                        break;
                    case "RESULTSUCCESS":
                        frm = form6;
                        break;
                    case "RESULTFAIL":
                        frm = form7;
                        break;
                }
                return frm;
            }
        }
    }
}
