using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using PanaceaLib;
using PanaceaLib.Controls;
using PanaceaLib.Services;

namespace Panacea.Pages
{
    public class RequestServicePopup : PanaceaPage
    {
        public string Title { get; set; }
        public event EventHandler Click;
        public event EventHandler SignIn;
    }
}
