/*
 * Contract for objects that change personal settings, raising events for whether a change is
 * allowed, an ErrorCode on failure, success, and start and end tagged with PersonalActions.
 */
using System;
using Norlenex.WebApi.Model;
using norlenex.Editor.ViewModels.Navigates;

namespace norlenex.Editor.ViewModels.Users
{
    public delegate void ErrorEventHandler(object sender,ErrorCode errorCode);
    public interface IPersonalModify
    {
        event Action<object, bool> CanBeModified;
        event Action<object, ErrorCode> ModifyError;
        event EventHandler ModifySuccess;
        event Action<object, PersonalActions> ModifyStart;
        event Action<object, PersonalActions> ModifyEnd;
    }
}
