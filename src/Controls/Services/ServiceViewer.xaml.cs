using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using PanaceaLib;
using PanaceaLib.Controls;
using PanaceaLib.Services;

namespace Panacea.Controls.Services
{
    public class ServiceViewer : UserControl
    {
        public List<Service> Services { get; set; }
        public event EventHandler Click;
    }
}
