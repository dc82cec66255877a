/*
 * Shows Service tiles. A tile click raises Click with the tile's bound Service as the sender.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using PanaceaLib.Services;

namespace Panacea.Controls.Services
{
    public partial class ServiceViewer
    {
        public ServiceViewer()
        {
            InitializeComponent();
        }

        public List<Service> Services
        {
            // The getter casts ItemsSource, so it returns null until a list is set.
            get { return (List<Service>)items.ItemsSource; }
            set { items.ItemsSource = value; }
        }

        /// <summary>
        ///     Raised with the clicked Service as sender.
        /// </summary>
        public event EventHandler Click;

        private void Tile_Click(object sender, RoutedEventArgs e)
        {
            Click?.Invoke(((FrameworkElement)sender).DataContext, EventArgs.Empty);
        }
    }
}
