/*
 * A synchronized observable collection of Device items whose Initialize method has an empty body.
 */
using Livet;
using RennoTec.Models;
using GongSolutions.Wpf.DragDrop;
using System.Windows;
using RennoTec.Views;

namespace RennoTec.ViewModels
{
    public class DeviceCollectionViewModel : ObservableSynchronizedCollection<Device>
    {
        public void Initialize()
        {
        }
    }
}
