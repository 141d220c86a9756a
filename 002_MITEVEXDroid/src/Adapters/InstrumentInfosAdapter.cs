/*
 * Binds a list of instrument label/value pairs to the rows of an Android list view. GetView reuses
 * a recycled row when its Tag holds a view holder; otherwise it inflates the instrumentInfoItem
 * layout and caches the row's two text views in a new holder. In both cases it then fills the two
 * text views from the item at that position. Count and item access read the caller's list
 * directly, so the adapter always shows that list's current contents.
 */
using System.Collections;
using MITEVEX.Models;
using Android.App;
using Android.Content;
using Android.Runtime;
using Android.Views;
using Android.Widget;

namespace MITEVEX.Droid.Adapters
{
    /// <summary>
    /// Adapt list<InstrumentInfo> to a custom view (android adapter)
    /// </summary>
    class InstrumentInfosAdapter : BaseAdapter
    {
        /// <summary>
        /// Held by reference, not copied. Each entry is cast both to Java.Lang.Object and to
        /// CustomLogMessage.InstrInfo, so entries have to be both types or those casts throw.
        /// </summary>
        ArrayList list;
        Context context;

        public InstrumentInfosAdapter(Context context, ArrayList instrumentInfos) : base()
        {
            this.context = context;
            this.list = instrumentInfos;
        }

        public override Java.Lang.Object GetItem(int position)
        {
            return (Java.Lang.Object)list[position];
        }

        public CustomLogMessage.InstrInfo GetInstrInfoItem(int position)
        {
            return (CustomLogMessage.InstrInfo)list[position];
        }

        /// <summary>
        /// Ids are positions, so the item at index 3 has id 3 and its id shifts when items are
        /// inserted before it.
        /// </summary>
        public override long GetItemId(int position)
        {
            return position;
        }

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            View view = convertView;
            InstrumentInfosAdapterViewHolder holder = null;

            if (view != null)
            {
                holder = view.Tag as InstrumentInfosAdapterViewHolder;
            }

            if (holder == null)
            {
                holder = new InstrumentInfosAdapterViewHolder();
                var inflater = context.GetSystemService(Context.LayoutInflaterService).JavaCast<LayoutInflater>();
                view = inflater.Inflate(Resource.Layout.instrumentInfoItem, parent, false);
                holder.Label = view.FindViewById<TextView>(Resource.Id.instrumentInfoLabel);
                holder.Value = view.FindViewById<TextView>(Resource.Id.instrumentInfoValue);
                view.Tag = holder;
            }

            CustomLogMessage.InstrInfo instrInfo = GetInstrInfoItem(position);
            holder.Label.Text = instrInfo.Label;
            holder.Value.Text = instrInfo.Value;


            return view;
        }

        public override int Count
        {
            get { return list.Count; }
        }
    }

    /// <summary>
    /// Derives from Java.Lang.Object because View.Tag only stores Java objects.
    /// </summary>
    class InstrumentInfosAdapterViewHolder : Java.Lang.Object
    {
        //Your adapter views to re-use
        public TextView Label { get; set; }
        public TextView Value { get; set; }
    }
}
