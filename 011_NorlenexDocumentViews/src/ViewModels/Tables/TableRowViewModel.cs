/*
 * Wraps a TableRow so its height can be bound as a pixel GridLength and restored from a
 * name-to-value map by reflection.
 */
using Avalonia.Controls;
using CommunityToolkit.Mvvm.ComponentModel;
using Norlenex.Document.Views.Elements.Tables;
using System.Collections.Generic;

namespace Norlenex.Document.Views.ViewModels.Tables
{
    public class TableRowViewModel : ObservableObject
    {
        public TableRowViewModel(TableRow row,TableViewModel owner)
        {
            Model = row;
            Owner = owner;
        }

        public TableViewModel Owner { get; private set; }

        public TableRow Model { get; private set; }

        /// <summary>
        /// Only the numeric part is stored, and it reads back in pixels. OnPropertyChanged with no
        /// argument takes the property name Height from the caller.
        /// </summary>
        public GridLength Height
        {
            get => new GridLength(Model.Height, GridUnitType.Pixel); set
            {
                if (Height != value)
                {
                    Model.Height = value.Value;
                    OnPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Assigns each entry to the property of the same name. Unlike the column view model, it
        /// keeps no snapshot afterwards.
        /// </summary>
        public void SetCurrentValues(Dictionary<string, object>? values)
        {
            System.Type t = this.GetType();
            foreach (KeyValuePair<string, object> kvp in values)
            {
                t.GetProperty(kvp.Key).SetValue(this, kvp.Value);
            }
        }
    }
}
