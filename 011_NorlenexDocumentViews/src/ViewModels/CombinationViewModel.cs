/*
 * Groups document elements into one combination element and splits it again. Combine takes the
 * union of the elements' actual bounds as the group box. It moves each element model into
 * group-relative coordinates and replaces the elements in the owner document with one new,
 * selected combination. Separate removes the combination and puts each child back into the
 * document with the group's rotation folded into its own position and angle.
 */
using System.Collections.Generic;
using System.Linq;

using Avalonia;

using norlenex.Util;

using Norlenex.Document.Views.Elements;
using Norlenex.Document.Views.VectorElements;

namespace Norlenex.Document.Views.ViewModels;
public class CombinationViewModel : ElementsPanelViewModel {
    public CombinationViewModel(CombinationElement combinationElement, DocumentViewModel parent) : base(combinationElement, parent) {
    }

    public List<DocumentElementViewModel> Separate() {
        // Copied before the combination is removed, so the loop works on a fixed list of children.
        var newModels = this.Elements.ToList();
        // The group's own placement, including its rotation, which each child takes over.
        var groupLayout = new CombinationLayout.ElementLayout {
            Left = this.Left,
            Top = this.Top,
            Width = this.Width,
            Height = this.Height,
            RotateAngle = this.RotateAngle,
        };
        this.OwnerDocument!.RemoveElement(this);


        foreach (var element in newModels) {
            var localLayout = new CombinationLayout.ElementLayout {
                Left = element.Left,
                Top = element.Top,
                Width = element.Width,
                Height = element.Height,
                RotateAngle = element.RotateAngle
            };

            // Turns the child's layout inside the group into a document-level layout with the
            // group rotation folded in; only Left, Top and RotateAngle are written back, so Width
            // and Height stay as they were.
            var relativeLayout = CombinationLayout.BakeGroupRotation(localLayout, groupLayout);

            // --- 回写到 VM（只改摆放参数） ---
            element.Left = relativeLayout.Left;
            element.Top = relativeLayout.Top;
            element.RotateAngle = relativeLayout.RotateAngle;
            this.OwnerDocument!.AddItem(element);
        }
        // Returns the same child view models that are now in the document.
        return newModels;
    }

    public static CombinationViewModel? Combine(List<DocumentElementViewModel> elements) {
        // An empty list returns null without touching any document.
        if (elements.Count == 0) {
            return null;
        }
        // The first element's owner document is used both to remove every element and to host the
        // new group.
        var ownerDocument = elements.First().OwnerDocument;
        var combinationModel = new CombinationElement();
        var minLeft = double.MaxValue;
        var minTop = double.MaxValue;
        var maxRight = double.MinValue;
        var maxBottom = double.MinValue;
        var maxZIndex = int.MinValue;
        // Bounds come from each ActualRect: a rect at (10,20) sized 30x40 and one at (50,5) sized
        // 10x10 give left 10, top 5, right 60 and bottom 60, so the group is 50 wide and 55 high.
        foreach (var element in elements) {
            Rect rect = element.ActualRect;
            if (rect.Left < minLeft) {
                minLeft = rect.Left;
            }
            if (rect.Right > maxRight) {
                maxRight = rect.Right;
            }
            if (rect.Top < minTop) {
                minTop = rect.Top;
            }
            if (rect.Bottom > maxBottom) {
                maxBottom = rect.Bottom;
            }
            // The group takes the highest ZIndex among its members.
            if (element.ZIndex > maxZIndex) {
                maxZIndex = element.ZIndex;
            }
            ownerDocument!.RemoveElement(element);
        }
        foreach (var element in elements) {
            DocumentElement elementModel = element.Model;


            // Offsets each model by the group's top-left corner (minLeft, minTop); only the
            // model's Left and Top change, while its size and angle are kept.
            var gl = CombinationLayout.ToGroupRelative(
                new CombinationLayout.ElementLayout {
                    Left = elementModel.Left,
                    Top = elementModel.Top,
                    Width = elementModel.Width,
                    Height = elementModel.Height,
                    RotateAngle = elementModel.RotateAngle
                },
                minLeft,
                minTop);



            elementModel.Left = gl.Left;
            elementModel.Top = gl.Top;
            combinationModel.Elements.Add(elementModel);
        }
        combinationModel.Left = minLeft;
        combinationModel.Top = minTop;
        combinationModel.Width = maxRight - minLeft;
        combinationModel.Height = maxBottom - minTop;
        // A new group starts unrotated, whatever the angles of its members.
        combinationModel.RotateAngle = 0;
        combinationModel.ZIndex = maxZIndex;

        var combinationVM = new CombinationViewModel(combinationModel, ownerDocument!);
        ownerDocument!.AddItem(combinationVM);
        // The new group is selected as soon as it is added.
        combinationVM.IsSelected = true;
        return combinationVM;
    }

    /// <summary>
    /// Rotation permission follows the owner document, and the group cannot be resized as a whole.
    /// </summary>
    public override bool IsAnyAngleRotateEnabled => OwnerDocument!.IsAnyAngleRotateEnabled;
    public override bool IsResizable => false;

}
