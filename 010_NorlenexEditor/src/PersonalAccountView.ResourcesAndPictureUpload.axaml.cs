/*
 * Registers value converters and derived TextBlock and button control themes in the window's
 * resources, and uploads a new profile picture. The upload reads the image file, scales it to fit
 * within 300x300, crops a square from its top-left corner, saves it as a temporary PNG, uploads
 * it, and then sets the returned URL as the user's head image. Once past the login check, the
 * upload is bracketed by ViewModel.OnModifyStart and OnModifyEnd, with OnModifySuccess or
 * OnModifyError reported in between. A wait cursor is shown while it runs. Exceptions are logged
 * and shown in a message box, not rethrown.
 */
using norlenex.Editor.Controls;
using norlenex.Editor.Converters;
using norlenex.Editor.ViewModels.Navigates;
using norlenex.util;
using norlenex.Util;
using Norlenex.WebApi.Model;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Controls.Presenters;
using Avalonia.Data;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Media;
using Avalonia.Media.Imaging;
using Avalonia.Styling;
using Avalonia.VisualTree;
using Norlenex.Document.Views.Controls;
using Norlenex.Document.Views.Converters;
using MsBox.Avalonia;
using MsBox.Avalonia.Enums;
using SixLabors.ImageSharp;
using System;
using System.IO;
namespace norlenex.Editor;

public partial class PersonalAccountView : SimpleWindow
{

    private void AddLayoutResources()
    {
        Resources.Add("SolidColorBrushToColorConverter", new SolidColorBrushToColorConverter());
        Resources.Add("ReverseBoolToVisibilityConverter", new ReverseBoolConverter());
        Resources.Add("IndustryIdToNameConverter", new IndustryIdToNameConverter());

        // Each theme is based on a theme found with FindResource. If that lookup returns nothing
        // or something that is not a ControlTheme, BasedOn is null and the theme carries only the
        // setters added here.
        var headerTheme = new ControlTheme(typeof(TextBlock))
        {
            BasedOn = this.FindResource("TextBlock.Element.Property.Panel.Header") as ControlTheme
        };
        headerTheme.Setters.Add(new Setter(TextBlock.FontSizeProperty, 16d));
        // A dynamic resource lets the foreground follow later changes to that brush resource,
        // rather than keeping the value it had at creation.
        headerTheme.Setters.Add(new Setter(TextBlock.ForegroundProperty, new DynamicResourceExtension("Panel.Personal.Header.Foreground.Deep")));
        Resources.Add("header.Textbloock.Style", headerTheme);

        var descTheme = new ControlTheme(typeof(TextBlock))
        {
            BasedOn = this.FindResource("TextBlock.Element.Property.Panel.Desc") as ControlTheme
        };
        descTheme.Setters.Add(new Setter(TextBlock.FontSizeProperty, 14d));
        descTheme.Setters.Add(new Setter(TextBlock.ForegroundProperty, new DynamicResourceExtension("Panel.Personal.Desc.Foreground")));
        Resources.Add("desc.Textbloock.Style", descTheme);

        var modifyButtonTheme = new ControlTheme(typeof(EasyColorButton))
        {
            BasedOn = this.FindResource("PersonalAccount.Modify.Button.Style") as ControlTheme
        };
        // These setters place any button using this theme in column 1 of its grid, spanning rows 0
        // through 2.
        modifyButtonTheme.Setters.Add(new Setter(Grid.ColumnProperty, 1));
        modifyButtonTheme.Setters.Add(new Setter(Grid.RowProperty, 0));
        modifyButtonTheme.Setters.Add(new Setter(Grid.RowSpanProperty, 3));
        Resources.Add("modify.Button.Style", modifyButtonTheme);
    }

    protected void ShowProfilePictureUploadView(System.IO.FileInfo imgFile,Action successAction, Action errorAction)
    {
        // A user who is not logged in returns before the try block, so no start or end
        // notification is raised and the cursor is not changed.
        if (!ViewModel.User.IsLogined)
        {
            return;
        }
        Avalonia.Media.Imaging.Bitmap? originalBitmap = null;
        Avalonia.Media.Imaging.Bitmap? resizedBitmap = null;
        Avalonia.Media.Imaging.Bitmap cropedBitmap = null;
        try
        {
            ViewModel.OnModifyStart(this, PersonalActions.ProfilePictureUpload);
            UIAction.Run(() =>
            {
                Cursor = new Cursor(StandardCursorType.Wait);
            });

            // 读取原始 Bitmap
            originalBitmap = new Avalonia.Media.Imaging.Bitmap(imgFile.FullName);
            // Width is clamped first, then height. For example, 400x900 becomes 300x675 and then
            // 133x300 after truncation, and the crop below keeps a 133x133 square. 600x400 becomes
            // 300x200 and needs no second step.
            if (originalBitmap.Size.Width > 300 || originalBitmap.Size.Height > 300)
            {
                // 计算缩放比例，保持等比例
                double newWidth = originalBitmap.Size.Width;
                double newHeight = originalBitmap.Size.Height;
                if (newWidth > 300)
                {
                    double ratio = 300.0 / newWidth;
                    newWidth = 300;
                    newHeight *= ratio;
                }
                if (newHeight > 300)
                {
                    double ratio = 300.0 / newHeight;
                    newHeight = 300;
                    newWidth *= ratio;
                }
                // 缩放
                resizedBitmap = ImageUtil.Resize(originalBitmap, (int)newWidth, (int)newHeight);
                //裁剪
                var rect = new Rectangle(0, 0, (int)Math.Min(resizedBitmap.Size.Width, resizedBitmap.Size.Height), (int)Math.Min(resizedBitmap.Size.Width, resizedBitmap.Size.Height));
                cropedBitmap = ImageUtil.CutBitmap(resizedBitmap, rect);
            }
            else
            {
                // Images already within 300x300 are not resized. The original is reused, which is
                // why the finally block compares resizedBitmap with originalBitmap before
                // disposing it, so the same bitmap is not disposed twice.
                resizedBitmap = originalBitmap;
                var rect = new Rectangle(0, 0, (int)Math.Min(resizedBitmap.Size.Width, resizedBitmap.Size.Height), (int)Math.Min(resizedBitmap.Size.Width, resizedBitmap.Size.Height));
                cropedBitmap = ImageUtil.CutBitmap(resizedBitmap, rect);
            }
            var path = EnvironmentUtil.GetDocTempDir(true);
            if (!Directory.Exists(path))
            {
                Directory.CreateDirectory(path);
            }
            // A GUID file name keeps repeated uploads from overwriting each other in the shared
            // temp directory.
            path = Path.Combine(path,Guid.NewGuid().ToString() + ".png");
            cropedBitmap.Save(path, 90);
            Response<Norlenex.WebApi.Model.FileInfo> res = Norlenex.WebApi.CommonApi.UploadFileNochange(path);
            // The user's image is updated only when the upload succeeds and also returns a
            // non-blank URL. Otherwise the upload response's code is reported as the error.
            if (res.IsSuccess && !String.IsNullOrWhiteSpace(res.Data.file_url))
            {
                var r = Norlenex.WebApi.UserApi.UpdateUserHeadImg(res.Data.file_url);
                if (r.IsSuccess)
                {
                    ViewModel.OnModifySuccess(this, null);
                }
                else
                {
                    ViewModel.OnModifyError(this, (ErrorCode)r.Code);
                }
            }
            else
            {
                ViewModel.OnModifyError(this, (ErrorCode)res.Code);
            }
            // This deletion only runs when no exception was thrown before this point.
            if (File.Exists(path))
            {
                File.Delete(path);
            }
        }
        catch (Exception ex)
        {
            norlenex.Util.Log.Error($"Error:{ex}");
            // The exception message is shown through UIAction.Run in a standard box with an empty
            // title.
            UIAction.Run(async () =>
            {
                await MessageBoxManager.GetMessageBoxStandard("", ex.Message).ShowAsync();
            });
        }
        finally
        {
            // This runs after success, reported errors and caught exceptions alike, so every
            // OnModifyStart past the login check is paired with an end.
            ViewModel.OnModifyEnd(this, PersonalActions.ProfilePictureUpload);
            if (originalBitmap is not null)
            {
                originalBitmap.Dispose();
            }
            if (resizedBitmap is not null && resizedBitmap != originalBitmap)
            {
                resizedBitmap.Dispose();
            }
            if(cropedBitmap is not null)
            {
                cropedBitmap.Dispose();
            }
            UIAction.Run(() =>
            {
                Cursor = new Cursor(StandardCursorType.Arrow);
            });
        }
    }
}
