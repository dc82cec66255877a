using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using PanaceaLib;
using PanaceaLib.Controls;
using PanaceaLib.Services;

namespace Panacea.Controls
{
    public class RegisterControl : PanaceaPage
    {
        public event EventHandler LoginRequested;

        public void Register(Action success, Action<string> error)
        {
            throw new NotImplementedException();
        }

        public void FocusFirstElement()
        {
            throw new NotImplementedException();
        }
    }
}
