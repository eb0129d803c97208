/*
 * Handles pointer editing of one element on a document: dragging a resize handle changes the bound
 * element's layout size and position, and dragging the container body moves the element. Both
 * handlers record the press point and the element's rotation, then subscribe move and release
 * callbacks on the captured pointer; each move rotates the screen delta into the element's frame
 * and divides by the document layout scale before writing LayoutX/Y or LayoutWidth/Height. Release
 * flushes the SingleAdaptingAction buffers, restores the document's property references and
 * releases capture. MoveToStack and MoveFromStack switch the DataSetState of stickable elements.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Reflection.Metadata;
using System.Text.RegularExpressions;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Controls.Primitives;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Markup.Xaml;
using Avalonia.Media;
using Avalonia.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Norlenex.Document.Views.Abstract;
using Norlenex.Fonts;
using Norlenex.Interface;
using Norlenex.Print.Views.Helpers;
using Norlenex.Print.Views.Models.PrintJobs;
using Norlenex.Util.Exceptions;
using Norlenex.Util.Loggers;
using Norlenex.Util.Windows;
using Norlenex.WebService.Views.Models.HTTPMessages;
using Norlenex.Zxing;
using SkiaSharp;
using ZXing;
using Norlenex.Document.Views.Models.EditableArea;
using Norlenex.Document.Views.Models;
using System.Xml.Linq;

namespace Norlenex.Document.Views.Edit;

public partial class DocumentElementEditContainer : DocumentElementEditContainerBase{

/// <summary>
/// resizeHandleName names the side being dragged ("left", "right", "top" or "bottom"), and the
/// pointer must already be captured by the handle, because that captured element receives the move
/// and release callbacks.
/// </summary>
private void OnResizeHandlePressed(object? sender, PointerPressedEventArgs e,string resizeHandleName) {
    if (DataContext is not EditableObject element) return;

    var rotateAngleDegrees = 0d;
    var rotateAngleRadians = 0d;
    
    if (element is IRotateElement rotateElement) {
        rotateAngleDegrees = rotateElement.RotateAngle();
        // The sign is inverted so screen deltas are rotated back into the element's unrotated
        // frame; for example 90 degrees becomes -π/2 radians.
        rotateAngleRadians = -rotateAngleDegrees * 2 * Math.PI / 360;
    }
    
    var layoutToBindingSAA = new SingleAdaptingAction(size => {
        element.LayoutWidth = size.Width;
        element.LayoutHeight = size.Height;
    });

    var resizeHandle = e.Pointer.Captured;
    var resizeHandlePosition = e.GetPosition(null);
    var resizeDirection = resizeHandleName;
    var documentScreenScale =  OwnerDocument.Scale;
    var scale = OwnerDocument.LayoutScale;
    var originLayoutWidth = element.LayoutWidth;
    var originLayoutHeight = element.LayoutHeight;
    
    var originLayoutX = element.LayoutX;
    var originLayoutY = element.LayoutY;
    EditorMarginChangeReason? reason = null;
    resizeHandle.OnPointerMoved(element, (_, e1) => {
        var positionInApp = e1.GetPosition(null);
        
        var dx = positionInApp.X - resizeHandlePosition.X;
        var dy = positionInApp.Y - resizeHandlePosition.Y;
        
        if (resizeDirection == null) return;
        // With -π/2 (cos 0, sin -1), rotatedDeltaX becomes dy and rotatedDeltaY becomes -dx, so a
        // vertical drag resizes the width of an element rotated 90 degrees.
        var rotatedDeltaX = dx * Math.Cos(rotateAngleRadians) - dy * Math.Sin(rotateAngleRadians);
        var rotatedDeltaY = dx * Math.Sin(rotateAngleRadians) + dy * Math.Cos(rotateAngleRadians);
        
        // Multiplier for the position shift on the left and top sides; without a window border it
        // is 2 when the drag goes right and down, -1 for any other drag with both components
        // nonzero, and stays 1 when dx or dy is zero.
        var ltHandlePlus = 1.0;
        
        if (WindowBorderThickness == null) {

            if (dx > 0 && dy > 0) {
                ltHandlePlus = 2;
            }else if (dx < 0 && dy < 0) {
                ltHandlePlus = -1;
            }else if (dx < 0 && dy > 0) {
                ltHandlePlus = -1;
            }else if (dx > 0 && dy < 0) {
                ltHandlePlus = -1;
            }
        }
       
        
        if (element is LabelElement labelElement) {
            // Label elements invert the handle to the opposite side of their ReactToDirection, and
            // the captured resizeDirection keeps that value for later moves.
            resizeDirection = labelElement.ReactToDirection switch {
                ReactToDirection.Left => "right",
                ReactToDirection.Top => "bottom",
                ReactToDirection.Right => "left",
                ReactToDirection.Bottom => "top",
                _ => resizeDirection
            };
        }
        
        switch (resizeDirection) {
            case "right":
                // Width grows from the original by the scaled delta and never drops below 2; for
                // example original 100, delta 30, scale 1.5 gives 120.
                element.LayoutWidth = Math.Max(2, originLayoutWidth + rotatedDeltaX / scale);
                break;
            case "left":
                // Width is taken from the leftward drag distance alone, floored at 2, and X shifts
                // by half the remaining difference; original 100, delta -60, scale 1 gives width
                // 60, deltaX 40 and X = originX - 20 × multiplier, clamped at 0.
                element.LayoutWidth = Math.Max((-rotatedDeltaX) / scale,2);
                var deltaX = originLayoutWidth - (-rotatedDeltaX) / scale; 
                element.LayoutX =Math.Max(originLayoutX - deltaX/2*ltHandlePlus, 0); 
                break;
            case "bottom":
                element.LayoutHeight = Math.Max(2, originLayoutHeight + rotatedDeltaY / scale);
                break;
            case "top":
                // Same scheme as the left side, but on the vertical axis with the difference
                // itself floored at 2, and Y is clamped to 0 when it would go negative.
                element.LayoutHeight = Math.Max(rotatedDeltaY / scale,2);
                var deltaY = Math.Max(originLayoutHeight - rotatedDeltaY / scale, 2);
                var layoutY = originLayoutY + deltaY/2*ltHandlePlus;
                element.LayoutY =layoutY >= 0 ? layoutY : 0; 
                break;
                
        }
    });
    resizeHandle.OnPointerReleased(element,(_, _) => {
        // Pending buffered sizes are pushed before the document rebuilds its property references
        // and capture ends.
        layoutToBindingSAA.Flush();
        OwnerDocument.ResetRefForProperties();
        resizeHandle.Release();
    });
}
private void ElementEditContainer_OnPointerPressed(object? sender, PointerPressedEventArgs e)
{
    var p = e.GetCurrentPoint(this);
    // Only primary-button presses start a drag; middle, right and other updates fall through
    // untouched.
    if (p.Properties.PointerUpdateKind is PointerUpdateKind.Other or PointerUpdateKind.MiddleButtonPressed  or PointerUpdateKind.RightButtonPressed) {
        return;
    }
    if (DataContext is not EditableObject { Selectable: true }) return;
    Focus();
    e.Pointer.Capture(this);
    // Property references stay disabled for the whole drag and are turned back on in the release
    // handler.
    OwnerDocument.ReferenceForPropertiesEnable = false;
    var widthMoveToStack = new SingleAdaptingAction(size => {
        EditableObject.LayoutWidth = size.Width; 
        EditableObject.LayoutHeight = size.Height; 
    });

    var lastPositionToStack = new SingleAdaptingAction(point => {
        EditableObject.LayoutX = point.X; 
        EditableObject.LayoutY = point.Y; 
    });
    var shapeRotateAngleAsRadians = 0d;
    if (EditableObject is IRotateElement rotateElement) {
        shapeRotateAngleAsRadians = -rotateElement.RotateAngle() * 2 * Math.PI / 360;
    }
    e.Pointer.Captured.OnPointerMoved(OwnerDocument,(_, e1) => {
        var currentPos = e1.GetCurrentPoint(this);
        
        // Delta is measured from the press point in this container's coordinates and added to the
        // current layout position on every move.
        var deltaX = currentPos.Position.X  - p.Position.X;
        var deltaY = currentPos.Position.Y  - p.Position.Y;
        
        var rotatedDx = deltaX * Math.Cos(shapeRotateAngleAsRadians) - deltaY * Math.Sin(shapeRotateAngleAsRadians);
        var rotatedDy = deltaX * Math.Sin(shapeRotateAngleAsRadians) + deltaY * Math.Cos(shapeRotateAngleAsRadians);
        
        
        // A move is dropped entirely, not clamped, when the new position plus 5 would reach the
        // document's right or bottom edge.
        if (((EditableObject.LayoutX + rotatedDx/OwnerDocument.LayoutScale) * OwnerDocument.LayoutScale) + 5 >= OwnerDocument.ActualWidth){
            return;
        }

        if (((EditableObject.LayoutY + rotatedDy /OwnerDocument.LayoutScale) * OwnerDocument.LayoutScale) + 5 >= OwnerDocument.ActualHeight){
            return;
        }
        
        lastPositionToStack.Accept(new Point(EditableObject.LayoutX + rotatedDx /OwnerDocument.LayoutScale,
            EditableObject.LayoutY + rotatedDy /OwnerDocument.LayoutScale));
    });

    // Release flushes both buffers so the last position is written, re-enables references and
    // frees the pointer.
    e.Pointer.Captured.OnPointerReleased(OwnerDocument,(_, _) => {
        lastPositionToStack.Flush();
        widthMoveToStack.Flush();
        OwnerDocument.ReferenceForPropertiesEnable = true;
        e.Pointer.Captured?.Release();
    });
    // The element is selected and the event marked handled immediately on press, before any
    // movement happens.
    OwnerDocument.ResetRefForProperties();
    OwnerDocument.SelectedObject = EditableObject;
    e.Handled = true;
}

private void MoveToStack()
{
    // Only elements with CanStick enter the stack state; Entity elements and labels repeating by
    // direction keep their state.
    if (EditableObject is not { CanStick: true } shapeElement) return;
    if (shapeElement.DataSetState is DataSetState.Entity) {
        return;
    }

    if (shapeElement is LabelElement le && le.DataSetState is DataSetState.RepeatAsDirection) {
        return;
    }
    
    EditableObject.DataSetState = DataSetState.DataSetAsStack;
}

private void MoveFromStack()
{
    if (EditableObject is not { CanStick: true } shapeElement) return;
    if (shapeElement.DataSetState is DataSetState.Entity) {
        return;
    }

    // With a non-empty data set on the owner document the element becomes EntityAsStack; an empty
    // set or a null document makes the comparison false, giving Entity.
    EditableObject.DataSetState = OwnerCollection.OwnerDocument?.DataSet.Count > 0 ? DataSetState.EntityAsStack : DataSetState.Entity;
  
}
    public DocumentElementEditContainer() {
        AvaloniaXamlLoader.Load(this);

 
    }
    
}
