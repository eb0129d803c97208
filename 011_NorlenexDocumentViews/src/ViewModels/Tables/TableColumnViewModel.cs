/*
 * Wraps a TableColumn so its width can be bound as a pixel GridLength and captured or restored as
 * a name-to-value map. SetCurrentValues assigns each entry, by reflection, to the property of the
 * same name. It then retakes the snapshot, so the stored map matches the values just applied.
 */
using Avalonia.Controls;
using CommunityToolkit.Mvvm.ComponentModel;
using Norlenex.Document.Views.Elements.Tables;
using Norlenex.Document.Views.Operations;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Norlenex.Documents.ViewModels.Operations;

namespace Norlenex.Document.Views.ViewModels.Tables
{
    public class TableColumnViewModel : ObservableObject, IUpdatePropertysObject
    {
        private Dictionary<string, object>? _values;

        public TableColumnViewModel(TableColumn Column,TableViewModel owner)
        {
            Model = Column;
            Owner = owner;
            _values = GetCurrentValues();
        }

        public TableViewModel Owner { get; private set; }

        public TableColumn Model { get; private set; }

        /// <summary>
        /// Only the numeric part of an assigned GridLength is stored, and the getter always reports
        /// it in pixels. So a 2-star width reads back as 2 pixels.
        /// </summary>
        public GridLength Width
        {
            get => new GridLength(Model.Width, GridUnitType.Pixel); set
            {
                if (Width != value)
                {
                    Model.Width = value.Value;
                    OnPropertyChanged(nameof(Width));
                }
            }
        }

        public void SetCurrentValues(Dictionary<string, object>? values)
        {
            System.Type t = this.GetType();
            // Each key must name a public settable property of this type, and its value must have
            // a matching type.
            foreach (KeyValuePair<string, object> kvp in values)
            {
                t.GetProperty(kvp.Key).SetValue(this, kvp.Value);
            }
            SaveCurrentValues();
        }

        public void SaveCurrentValues()
        {
            _values = GetCurrentValues();
        }


        public Dictionary<string, object>? GetCurrentValues()
        {
            return new Dictionary<string, object>()
            {
                [nameof(Width)]= Width
            };
        }

        /// <summary>
        /// Produces no operation for a property change.
        /// </summary>
        public IOperation? OnPropertyChanged()
        {
            return null;
        }

        /// <summary>
        /// Exposes the toolkit's protected notification so callers can raise it by name. With no
        /// argument, it uses the calling member's name.
        /// </summary>
        public new void OnPropertyChanged([CallerMemberName] string? propertyName = null)
        {
            base.OnPropertyChanged(propertyName);
        }
    }
}
