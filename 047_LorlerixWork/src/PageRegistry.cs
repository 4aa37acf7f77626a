/*
 * Keeps the list of pages with no page listed twice (compared by reference) and forwards Init,
 * Cycle, UpdateFont and OnDataEvent to each page in registration order.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

using IXMETRA.AppDefn;

namespace Lorlerix.Work {
	public class PageRegistry {
		private List<Page> pages;

		public int Count {
			get {
				return pages.Count;
			}
		}
		public Page this[int index] {
			get {
				return pages[index];
			}
		}
		public PageRegistry() {
			pages = new List<Page>();
		}
		/// <summary>
		/// A page already in the list is ignored, so registering twice adds it once.
		/// </summary>
		public void Register(Page page) {
			Page page1;
			List<Page>.Enumerator enumerator = pages.GetEnumerator();
			while (enumerator.MoveNext()) {
				page1 = enumerator.Current;
				bool flag1 = object.ReferenceEquals(page1, page);
				if (!flag1) {
					continue;
				}
				return;
			}
			pages.Add(page);
		}
		/// <summary>
		/// Removes the first reference match and stops at once, since removing during enumeration
		/// would make the next MoveNext throw; an unknown page is ignored.
		/// </summary>
		public void Unregister(Page page) {
			Page page1;
			List<Page>.Enumerator enumerator = pages.GetEnumerator();
			while (enumerator.MoveNext()) {
				page1 = enumerator.Current;
				bool flag1 = object.ReferenceEquals(page1, page);
				if (!flag1) {
					continue;
				}
				pages.Remove(page1);
				break;
			}
		}
		/// <summary>
		/// A page that registers or unregisters pages from inside these forwarded calls changes the
		/// list mid-loop and makes the enumerator throw.
		/// </summary>
		public void Init() {
			Page page;
			List<Page>.Enumerator enumerator = pages.GetEnumerator();
			while (enumerator.MoveNext()) {
				page = enumerator.Current;
				page.Init();
			}
		}
		public void Cycle() {
			Page page;
			List<Page>.Enumerator enumerator = pages.GetEnumerator();
			while (enumerator.MoveNext()) {
				page = enumerator.Current;
				page.Cycle();
			}
		}
		public void UpdateFont() {
			Page page;
			List<Page>.Enumerator enumerator = pages.GetEnumerator();
			while (enumerator.MoveNext()) {
				page = enumerator.Current;
				page.UpdateFont();
			}
		}
		public void OnDataEvent(Object data) {
			Page page;
			List<Page>.Enumerator enumerator = pages.GetEnumerator();
			while (enumerator.MoveNext()) {
				page = enumerator.Current;
				page.OnDataEvent(data);
			}
		}
	}
}
