/*
 * Defines a generic event-args wrapper and a view that holds context-menu items. It passes menu
 * requests, with their screen point, to subscribers of its delegate field. Each item pairs a title
 * with the action to run when that item is chosen.
 */
using System.Collections.Generic;
using Xamarin.Forms;
using Point = Xamarin.Forms.Point;

namespace Elronia.CustomRenderers
{
    public class EventArgs<T> : System.EventArgs
    {
        /// <summary>
        /// Set once in the constructor and exposed through the read-only Data property.
        /// </summary>
        private readonly T p_EventData;

        public EventArgs(T data)
        {
            p_EventData = data;
        }

        public T Data
        {
            get { return p_EventData; }
        }
    }

	public class ContextMenuView : View
	{
		/// <summary>
		/// Has no initializer, so the list is null until someone assigns it.
		/// </summary>
		public List<ContextMenuItem> Items { get; set; }

		public bool IsKeyboardOpen { get; set; }
		/// <summary>
		/// A public delegate field, not an event, so outside code can replace or invoke it directly
		/// as well as add handlers with +=.
		/// </summary>
		public System.EventHandler<Point> MenuRequested;

		public void RequestMenu(object sender, Point point)
		{
			MenuRequested?.Invoke(sender, point);
		}
	}

	public class ContextMenuItem
	{
		public System.Action CallBack { get; private set; }
		public string Title { get; private set; }

		public ContextMenuItem(string title, System.Action callBack)
		{
			Title = title;
			CallBack = callBack;
		}
	}
}
