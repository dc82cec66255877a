using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using PanaceaLib;
using PanaceaLib.Controls;
using PanaceaLib.Services;

namespace Panacea.Pages.Popups
{
    public class ChangeServiceTypeWarning : PanaceaPage
    {
        public event EventHandler Continue;
        public event EventHandler Cancel;
    }
}
