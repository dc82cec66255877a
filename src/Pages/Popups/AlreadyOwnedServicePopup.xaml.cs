using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using PanaceaLib;
using PanaceaLib.Controls;
using PanaceaLib.Services;

namespace Panacea.Pages.Popups
{
    public class AlreadyOwnedServicePopup : PanaceaPage
    {
        public List<Service> Services { get; set; }
        public event EventHandler Continue;
        public event EventHandler Cancel;
    }
}
