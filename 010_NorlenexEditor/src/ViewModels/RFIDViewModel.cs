/*
 * Adapts an RFID element for editing: it exposes the element's RFID type and position with fixed
 * choice lists, and accepts input text only when it is hexadecimal.
 */
using Avalonia.Data;
using CommunityToolkit.Mvvm.ComponentModel;
using Norlenex.Document.Views.Elements;
using Norlenex.Document.Views.ViewModels;
using Norlenex.Templates;
using norlenex.Util;
using System;
using System.Collections.Generic;
using RFID;

namespace norlenex.Editor.ViewModels
{
    public class RFIDViewModel : TextElementViewModel
    {
        public RFIDViewModel(RFIDElement element, DocumentViewModel parent)
            : base(element, parent)
        {
            Model = element;
            // Choice lists for the pickers, two entries each, built once per view model.
            RFIDPositions = new List<RFIDPosition>();
            RFIDPositions.Add(RFIDPosition.Start);
            RFIDPositions.Add(RFIDPosition.End);

            RFIDTypes = new List<RFIDType>();
            RFIDTypes.Add(RFIDType.Normal);
            RFIDTypes.Add(RFIDType.Test);
        }

        public List<RFIDType> RFIDTypes { get; private set; }
        public RFIDElement Model { get; private set; }
        public RFIDType RFIDType
        {
            get => Model.RFIDType;

            set
            {
                // Writes straight to the element and raises only on a real change; RFIDPosition
                // follows the same pattern.
                if (Model.RFIDType != value)
                {
                    Model.RFIDType = value;
                    OnPropertyChanged(nameof(RFIDType));
                }
            }
        }

        public List<RFIDPosition> RFIDPositions { get; private set; }

        public RFIDPosition RFIDPosition
        {
            get => Model.RFIDPosition;

            set
            {
                if (Model.RFIDPosition != value)
                {
                    Model.RFIDPosition = value;
                    OnPropertyChanged(nameof(RFIDPosition));
                }
            }
        }

        /// <summary>
        /// Compares with the model's text; rejected input is not stored, but the change is still
        /// raised so the view reads the getter again.
        /// </summary>
        public override string? InputText
        {
            get => base.InputText;

            set
            {
                if (Model.Text != value)
                {
                    if (IsValidText(value))
                    {
                        Text = value;
                    }
                  
                    OnPropertyChanged(nameof(InputText));
                }
            }
        }

        /// <summary>
        /// Null or empty text is allowed. Letters are lowered first, so case does not matter:
        /// "1A2f" passes, while "0x1F" fails on 'x', and a space fails too.
        /// </summary>
        private bool IsValidText(string? text)
        {
            if (string.IsNullOrEmpty(text))
                return true;

            // 匹配16进制字符
            text = text.ToLower();
            foreach (char c in text)
            {
                if (!((c >= '0' && c <= '9') || (c >= 'a' && c <= 'f')))
                    return false;
            }
            return true;
        }
    }
}
