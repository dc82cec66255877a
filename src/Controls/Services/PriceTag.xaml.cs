using System.Windows;
using System.Windows.Controls;
using PanaceaLib.Services;
using Component = System.ComponentModel.Component;

namespace Panacea.Controls.Services
{
    /// <summary>
    ///     A pricetag to show the price of a service <see cref="PriceTag.Service" />
    /// </summary>
    public class PriceTag : Control
    {
        public static readonly DependencyProperty ServiceProperty;

        static PriceTag()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof (PriceTag), new FrameworkPropertyMetadata(typeof (PriceTag)));
            ServiceProperty = DependencyProperty.Register("Service", typeof (Service), typeof (PriceTag), new PropertyMetadata(null));
        }

        /// <summary>
        ///     The service from which we try to show the price
        /// </summary>
        public Service Service
        {
            get { return (Service) GetValue(ServiceProperty); }
            set { SetValue(ServiceProperty, value); }
        }
    }
}
