/*
 * Services reads and writes the list control's ItemsSource; reading throws if that source was set
 * elsewhere to a collection other than List<Service>.
 */
using System.Collections.Generic;
using PanaceaLib.Services;

namespace Panacea.Pages.Popups
{
    public partial class AlreadyOwnedServicePopup
    {
        public AlreadyOwnedServicePopup()
        {
            InitializeComponent();
        }

        public List<Service> Services
        {
            get { return (List<Service>)list.ItemsSource; }
            set { list.ItemsSource = value; }
        }
    }
}
