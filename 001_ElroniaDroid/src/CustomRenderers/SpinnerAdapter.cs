using System.Collections.Generic;
using Android.Content;
using Android.Views;
using Android.Widget;
using Elronia.CustomRenderers;
using Elronia.ViewModels.EmailViewModels;

namespace Elronia.Droid.CustomRenderers
{
    /// <summary>
    /// The rows of the mail-account spinner: the account's icon and name, a mark on the current
    /// account, and a button that removes the account (or, on the add-account row, adds one)
    /// through the element's ClickExitAccount / ClickAddUser commands.
    /// </summary>
    public class SpinnerAdapter : BaseAdapter
    {
        private readonly Context _context;
        private readonly List<SpinnerMailUser> _items;
        private readonly DropDownListView _element;

        public SpinnerAdapter(Context context, List<SpinnerMailUser> items, DropDownListView element)
        {
            _context = context;
            _items = items;
            _element = element;
        }

        public override int Count => _items.Count;

        public override Java.Lang.Object GetItem(int position)
        {
            return _items[position];
        }

        public override long GetItemId(int position)
        {
            return position;
        }

        /// <summary>
        /// Rows are built in code rather than inflated. A recycled row gets its holder back from
        /// its Tag, so the views and the click handler are created once per row.
        /// </summary>
        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            SpinnerViewHolder holder;
            var row = convertView as LinearLayout;
            if (row == null)
            {
                row = new LinearLayout(_context);
                holder = new SpinnerViewHolder
                {
                    EmailIcon = new ImageView(_context),
                    EmailName = new TextView(_context),
                    IsEmail = new ImageView(_context),
                    OtherImage = new ImageView(_context)
                };
                row.AddView(holder.EmailIcon);
                row.AddView(holder.EmailName);
                row.AddView(holder.IsEmail);
                row.AddView(holder.OtherImage);
                // The position is read from the tag at click time, not captured here. That way a
                // recycled row acts on the position it currently shows.
                holder.OtherImage.Click += (sender, e) => OnOtherImageClick(((Java.Lang.Integer)holder.OtherImage.Tag).IntValue());
                row.Tag = holder;
            }
            else
            {
                holder = (SpinnerViewHolder)row.Tag;
            }

            var item = _items[position];
            holder.EmailIcon.SetImageResource(item.GetIcon());
            holder.EmailName.Text = item.GetName();
            holder.IsEmail.Visibility = item.GetIsCurrent() ? ViewStates.Visible : ViewStates.Gone;
            // This must be set on every bind, not only on creation; otherwise a reused row's
            // button would act on its previous position. The int is stored as a Java Integer,
            // which the click handler casts back.
            holder.OtherImage.Tag = position;
            return row;
        }

        private void OnOtherImageClick(int position)
        {
            var item = _items[position];
            // A row without a mailbox user is the add-account row.
            if (item.GetMailBoxUser() == null)
            {
                _element.ClickAddUser?.Execute(null);
            }
            else
            {
                // The command receives a new view model with the row's mailbox user and name, not
                // the row item itself.
                _element.ClickExitAccount?.Execute(new EmailUserViewModel
                {
                    MailBoxUser = item.GetMailBoxUser(),
                    MailName = item.GetName()
                });
            }
        }
    }
}
