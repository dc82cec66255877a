using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using PanaceaLib;
using PanaceaLib.Controls;
using PanaceaLib.Services;

namespace Panacea.Pages
{
    public class LockPageForUser : PanaceaPage
    {
        public PanaceaLib.Controls.Popups.IPopup Popup { get; set; }
    }
}
