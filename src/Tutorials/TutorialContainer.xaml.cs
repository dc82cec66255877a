using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using PanaceaLib;
using PanaceaLib.Controls;
using PanaceaLib.Services;

namespace Panacea.Tutorials
{
    public class TutorialContainer : PanaceaPage
    {
        public TutorialContainer()
        {
            throw new NotImplementedException();
        }
    }
}
