/*
 * Writes and reads lists or single objects of an IQuickXML type as child XML elements, with each
 * object filling or reading its own element through WriteContentTo and ReadContentFrom. A name
 * such as "Items|Item" puts the children inside one wrapper element named by the part before the
 * pipe. LoadAll and SaveAll wrap the same list handling around a whole file whose root element has
 * a given name.
 */
using System;
using System.Collections.Generic;
using System.Xml.Linq;

namespace IXMETRA
{
	public class QuickXML<T> where T : IQuickXML
	{
		public static void WriteAll(XElement parent,string name,IEnumerable<T> list)
		{
			var qxml=QuickXML.Writer(parent);
			// Only a pipe after the first character splits the name, and the wrapper is added even
			// when the list is empty.
			int pipe=name.IndexOf('|');
			if (pipe>0)
			{
				string parentName=name.Substring(0,pipe);
				parent=qxml.AddTag(parent,parentName);
				name=name.Substring(pipe+1);
			}
			foreach (T t in list)
			{
				XElement child=qxml.AddTag(parent,name);
				t.WriteContentTo(child);
			}
		}
		public static void WriteSingle(XElement parent,string name,T t)
		{
			var qxml=QuickXML.Writer(parent);
			XElement child=qxml.AddTag(parent,name);
			t.WriteContentTo(child);
		}
		public static T ReadSingle(XElement parent,string name,bool throwIfFails,IFactory<T> factory)
		{
			var qxml=QuickXML.Reader(parent);
			var child=qxml.FindSingle(parent,name,throwIfFails);
			// When throwIfFails is false, a missing element yields default(T). An object whose
			// ReadContentFrom fails is also replaced by default(T).
			if (!throwIfFails && child==null) return default(T);
			T t=factory.Create();
			if (!t.ReadContentFrom(child,throwIfFails)) return default(T);
			return t;
		}
		public static bool ReadSingle(XElement parent,string name,bool throwIfFails,T t)
		{
			var qxml=QuickXML.Reader(parent);
			var child=qxml.FindSingle(parent,name,throwIfFails);
			if (!throwIfFails && child==null) return false;
			if (!t.ReadContentFrom(child,throwIfFails)) return false;
			return true;
		}
		public static IEnumerable<T> ReadAll(XElement parent,string name,bool throwIfFails,Creator<T> factory)
		{
			return ReadAll(parent,name,throwIfFails,new CreatorFactory<T>(factory));
		}
		public static IEnumerable<T> ReadAll(XElement parent,string name,bool throwIfFails,IFactory<T> factory)
		{
			var qxml=QuickXML.Reader(parent);
			var answer=new List<T>();
			int pipe=name.IndexOf('|');
			if (pipe>0)
			{
				string parentName=name.Substring(0,pipe);
				parent=qxml.FindSingle(parent,parentName,throwIfFails);
				if (parent==null) return answer;
				name=name.Substring(pipe+1);
			}
			var elements=qxml.FindAll(parent,name);
			foreach (var element in elements)
			{
				var t=factory.Create();
				// Elements that fail to read are skipped rather than stopping the list.
				if (t.ReadContentFrom(element,throwIfFails)) answer.Add(t);
			}
			return answer;
		}
		public static IEnumerable<T> LoadAll(string fileName,string rootName,string name,Creator<T> factory)
		{
			return LoadAll(fileName,rootName,name,new CreatorFactory<T>(factory));
		}
		public static IEnumerable<T> LoadAll(string fileName,string rootName,string name,IFactory<T> factory)
		{
			try
			{
				XDocument file=QuickXML.Load(fileName);
				if (file==null) return new List<T>();
				XElement root=file.Root;
				// A root with another name, a null load or any exception all give an empty list,
				// and reading then runs with throwIfFails false.
				if (Utility.CompareNoCase(root.Name.LocalName,rootName)!=0) return new List<T>();
				return ReadAll(root,name,false,factory);
			}
			catch (Exception) { return new List<T>(); }
		}
		public static void SaveAll(string fileName,string rootName,string name,IEnumerable<T> list)
		{
			XDocument file=QuickXML.CreateDocument(rootName);
			XElement root=file.Root;
			WriteAll(root,name,list);
			QuickXML.Save(fileName,file);
		}
	}
}
