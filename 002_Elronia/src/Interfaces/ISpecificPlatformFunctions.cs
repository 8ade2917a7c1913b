/*
 * Gathers platform services behind one interface: window colour, the image gallery, circular
 * toolbar icons, sharing, settings, and checks for notifications and install region. It also
 * closes the app, and the members ending in _UWP cover toolbar placement, context menus, launch
 * settings and API checks.
 */
using Elronia.CustomRenderers;
using System.Collections.Generic;
using Elronia.Models;
using Elronia.Views;
using Xamarin.Forms;

namespace Elronia.Interfaces
{
    public interface ISpecificPlatformFunctions
    {
        Color GetWindowBackgroundColor();

        void OpenImageGallery(string bareJid, int chatImageId, string avatarFilePath = null);

        FileImageSource GetCircleToolbarImageSource(string filePath);

        void FixToolbarPlacement_UWP(Page page);

        void ShowContextMenu_UWP(List<ContextMenuItem> items, Point point);

        void OpenSettings();

        void Share(string text);

        bool AreNotificationsEnabled();

        bool IsInstalledOutsideOfMainlandChina();

        bool IsLaunchOnLoginEnabled_UWP();

        void SetLaunch_UWP();

        void SetLaunchOnLogin_UWP();

        bool HasApi_UWP(string apiType);

        void CloseApp();
    }
}
