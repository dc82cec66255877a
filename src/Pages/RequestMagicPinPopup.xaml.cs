using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using PanaceaLib;
using PanaceaLib.Controls;
using PanaceaLib.Services;

namespace Panacea.Pages
{
    public class RequestMagicPinPopup : PanaceaPage
    {
        public RequestMagicPinPopup()
        {
            throw new NotImplementedException();
        }
    }
}
