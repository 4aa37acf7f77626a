/*
 * Keeps a combo box's items in step with a list. The list is either a fixed array or one read from
 * a host property on each refresh, and the previous item is re-selected when still present.
 */
using System;
using System.Windows.Forms;

namespace IXMETRA
{
	public partial class Dialog
	{
		public class ListHolder<T>
		{
			ComboBox box;
			IArray<T> array;
			BindingTarget source;

			public ListHolder(ComboBox _box,IArray<T> _array)
			{
				box=_box;
				source=null;
				array=_array;
				Assign();
			}

			public ListHolder(ComboBox _box,object host,string propName)
			{
				box=_box;
				source=new BindingTarget(host,propName);
			
				// The property's declared type must be exactly IArray<T>.
				if(source.TargetType!=typeof(IArray<T>))
				{
					throw new Exception(String.Format("source must point to list<{0}>",typeof(IArray<T>).Name));
				}
				source.TargetChanged+=OnRefresh;
				Assign();
			}

			public void OnRefresh(object sender,EventArgs args)
			{
				Assign();
			}

			public void Assign()
			{
				object prev=box.SelectedItem;
				object show=null;
				if(source!=null)
				{
					array=(IArray<T>)source.Value;
				}
				box.Items.Clear();
				if(array!=null)
				{
					foreach (T a in array)
					{
						box.Items.Add(a);
						// Matching is by reference, so an equal but distinct object is not
						// re-selected. No match leaves the selection empty.
						if(Object.ReferenceEquals(a,prev))
						{
							show=a;
						}
					}
				}
				box.SelectedItem=show;
			}
		}
	}
}
