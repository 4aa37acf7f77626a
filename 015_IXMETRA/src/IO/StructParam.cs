/*
 * Implements a record-like parameter whose fields are themselves parameters. A StructType lists
 * named items, each holding a default Param, and a StructParam holds a Value built from that type.
 * Building a Value clones every item's default, so each struct instance owns its own field params
 * while the type keeps the templates. Fields are reached by index, or by name through the type's
 * FindItem. Copying works field by field, and only between values of the same struct type. The
 * type also builds an editing control that lays out each field's own editor under its name.
 */
using System;
using System.Collections.Generic;
using System.Text;

using System.Windows.Forms;

namespace IXMETRA.IO
{
    public class StructParam : Param
    {
        /// <summary>
        /// Assigned only in the constructor. The Struct setter and Copy write into this object
        /// rather than replacing it, so anyone holding the result of Struct keeps seeing the
        /// current contents.
        /// </summary>
        private Value value;

        public StructParam
        (
            StructType type
        )
        {
            value = new Value(type);
        }

        public class StructTypeItem
        {
            public StructTypeItem
            (
                string _name,
                Param _defValue
            )
            {
                name = _name;
                defValue = _defValue;
            }

            public string Name
            {
                get
                {
                    return name;
                }
            }

            /// <summary>
            /// Worked out from the default param on each read, so an item's type is whatever
            /// TypeDef its default reports.
            /// </summary>
            public TypeDef Type
            {
                get
                {
                    return defValue.GetTypeDef();
                }
            }

            public Param Default
            {
                get
                {
                    // Returns a fresh clone on every read, so a caller can change the result
                    // without altering the template that all values of this type start from.
                    return defValue.Clone();
                }
            }

            private string name;
            private Param defValue;
        }

        public class StructType : TypeDef
        {
            public StructType
            (
                string name,
                int ident
            ) : base(name, ident)
            {
                _params = new List<StructTypeItem>(0);
            }

            public void AddItem
            (
                string name,
                Param defValue
            )
            {
                // The order of AddItem calls fixes each item's index, which Value, FindItem and
                // GetEditor all rely on.
                _params.Add
                (
                    new StructTypeItem(name, defValue)
                );
            }

            public int Count
            {
                get
                {
                    return _params.Count;
                }
            }

            public StructTypeItem this[int i]
            {
                get
                {
                    return _params[i];
                }
            }

            /// <summary>
            /// Scans linearly with exact, case-sensitive string equality and returns the first
            /// match, so a duplicate name hides later items. It returns -1 when the name is absent,
            /// which the name-based getters turn into false.
            /// </summary>
            public int FindItem
            (
                string name
            )
            {
                int count;
                int i;
                
                count = Count;

                for (i = 0; i < count; i++)
                {
                    StructTypeItem item;

                    item = _params[i];

                    if (item.Name == name)
                    {
                        return i;
                    }
                }

                return -1;
            }

            public override Control GetEditor
            (
                Param value
            )
            {
                StructParam sp;
                Value val;
                Layout layout;
                int count;
                int i;


                sp = value as StructParam;

                // Returns null rather than throwing when the param is not a struct or belongs to
                // another struct type, so callers must handle a missing editor.
                if (sp == null)
                {
                    return null;
                }

                val = sp.Struct;

                if (val.TheType != this)
                {
                    return null;
                }

                layout = new Layout();

                count = Count;

                for (i = 0; i < count; i++)
                {
                    StructTypeItem item;
                    Param ip;
                    Control edit;

                    item = _params[i];

                    ip = val[i];

                    // Each field's editor comes from its item's type, so a field whose default is
                    // itself a StructParam gets a nested layout of its own.
                    edit = item.Type.GetEditor(ip);

                    layout.AddLine(item.Name, edit);
                }


                return layout;
            }

            public override Param Create()
            {
                return new StructParam(this);
            }

            private List<StructTypeItem> _params;
        }

        public class Value
        {
            public Value
            (
                StructType _type
            )
            {
                int count;
                int i;


                type = _type;

                _params = new List<Param>();

                count = type.Count;

                for (i = 0; i < count; i++)
                {
                    StructTypeItem item;
                    
                    item = type[i];

                    // Default clones on each call, so this value never shares field objects with
                    // the type or with other values.
                    _params.Add(item.Default);
                }
            }

            public StructType TheType
            {
                get
                {
                    return type;
                }
            }

            public int Count
            {
                get
                {
                    return _params.Count;
                }
            }

            public Param this[int i]
            {
                get
                {
                    return _params[i];
                }
            }

            public void Copy
            (
                Value toCopy
            )
            {
                int count;
                int i;


                // A value of a different struct type is left unchanged with no signal. Otherwise
                // fields are matched by index, relying on both values sharing one type.
                if (type != toCopy.type)
                {
                    return;
                }

                count = type.Count;

                for (i = 0; i < count; i++)
                {
                    _params[i].Copy(toCopy._params[i]);
                }
            }

            public bool GetReal
            (
                int index,
                ref double real
            )
            {
                RealParam rp;

                // A field that is not a RealParam yields false and leaves real untouched. An index
                // outside the list throws from the List indexer.
                rp = _params[index] as RealParam;

                if (rp == null)
                {
                    return false;
                }

                real = rp.Real;

                return true;
            }

            public bool GetReal
            (
                string name,
                ref double real
            )
            {
                int index;

                // An unknown name gives false with real untouched, the same outcome as a field of
                // the wrong kind.
                index = type.FindItem(name);

                if (index < 0)
                {
                    return false;
                }

                return GetReal(index, ref real);
            }

            public bool GetBool
            (
                int index,
                ref bool boolean
            )
            {
                BoolParam bp;

                // Mirrors GetReal: the wrong field kind gives false and leaves boolean as it was.
                bp = _params[index] as BoolParam;

                if (bp == null)
                {
                    return false;
                }

                boolean = bp.Bool;

                return true;
            }

            public bool GetBool
            (
                string name,
                ref bool boolean
            )
            {
                int index;

                index = type.FindItem(name);

                if (index < 0)
                {
                    return false;
                }

                return GetBool(index, ref boolean);
            }

            public override string ToString()
            {
                StringBuilder sb;

                int count;
                int i;

                sb = new StringBuilder();
                sb.Capacity = 200;
                sb.Append("{ ");

                count = type.Count;

                for (i = 0; i < count; i++)
                {
                    StructTypeItem item;

                    if (i > 0)
                    {
                        sb.Append(", ");
                    }

                    item = type[i];

                    sb.Append(item.Name);
                    sb.Append(": ");

                    // The text comes from each field's Print. For items x and y printing as 1 and
                    // true the result is "{ x: 1, y: true}", with no space before the closing
                    // brace.
                    sb.Append(_params[i].Print());
                }

                sb.Append("}");

                return sb.ToString();
            }

            private StructType type;
            private List<Param> _params;
        }

        public override TypeDef GetTypeDef()
        {
            return value.TheType;
        }

        public override void Copy
        (
            Param param
        )
        {
            StructParam sp;

            // The cast throws InvalidCastException when param is not a StructParam. A struct of
            // another type is then ignored by Value.Copy.
            sp = (StructParam)param;

            value.Copy(sp.value);
        }

        public override string Print()
        {
            return value.ToString();
        }

        public Value Struct
        {
            get
            {
                return value;
            }

            set
            {
                // Copies field values into the existing Value instead of storing the given object,
                // so the two stay separate, and a value of another struct type is ignored.
                this.value.Copy(value);
            }
        }
    }
    }
