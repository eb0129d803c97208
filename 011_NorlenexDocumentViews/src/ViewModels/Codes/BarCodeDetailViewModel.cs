/*
 * Per-code-system detail view models for a bar code derive from this base. Each subclass names its
 * system and default text and reads the text through Parent, which the owner sets before calling
 * Initialize. By default IsValid accepts only non-empty text made of the ASCII digits 0 to 9.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Messaging;
using Norlenex.Document.Views.Elements.Codes;
using Norlenex.Document.Views.Models.BarCodes;
using System;
using Norlenex.BarCodes;

namespace Norlenex.Document.Views.ViewModels.Codes
{
    public abstract class BarCodeDetailViewModel : ObservableObject
    {
        public abstract BarCodeSystem CodeSystem {  get; }

        public virtual string DefaultText
        { get { return "12345678"; } }

        public BarCodeViewModel Parent { get; set; }

        public virtual void Initialize() { }  

        public virtual void OnTextChanged() { }

        public virtual bool IsValid
        {
            get
            { 
                // Parent must already be set, because the getter dereferences it before any null
                // check. "12345678" passes this check, while "" or "12A4" fails it.
                if(String.IsNullOrEmpty(Parent.Text))
                {
                    return false;
                }
                string text = Parent.Text;
                foreach (var c in text)
                {
                    if (c<'0'|| c>'9') return false;
                }
                return true;
            }
        }
    }
}
