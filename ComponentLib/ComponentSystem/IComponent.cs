/*
 * Gives every game-object component a shared base with XML loading, and defines a point light
 * built on it. A component stores only the name hash of its owning object. The Entity property
 * asks the GameObjectManager singleton for that object's entity interface on each access instead
 * of holding a reference. Derived Init methods pass their XML element to ReadProperties, which
 * sets public properties by reflection from the child elements. CmpLightPoint registers its
 * creator, cleaner and Draw subscription with the manager, and on each Draw message sends a
 * bounding sphere, its colour and its range pair to the renderer singleton.
 */
using System;
using System.Linq;

using System.Xml;
using System.Xml.Serialization;

using Microsoft.Xna.Framework;

using SystemLib;
using ComponentLib.ComponentSystem;
using ComponentLib.Components;

namespace ComponentLib.ComponentSystem
{
    public abstract class IComponent
    {
        public abstract ComponentType Type
        {
            get;
        }

        protected int mObjectNameHash;
        public int ObjectNameHash
        {
            get { return mObjectNameHash; }
            set { mObjectNameHash = value; }
        }

        public abstract void Init(XmlReader node);

        public ICmpEntity Entity
        {
            get
            {
                // The result is not cached, so every access repeats the manager lookup for
                // mObjectNameHash.
                return (ICmpEntity)(GameObjectManager.Instance.QueryInterface(mObjectNameHash, InterfaceID.Entity));
            }
        }

        public abstract MessageResult HandleMessage(MessageType msg, object msg_param);

        /// <summary>
        /// Reads the current node's text as floats separated by single spaces, using invariant
        /// culture, so "1.5 0 -2" gives X=1.5, Y=0, Z=-2. Tokens after the third are ignored, while
        /// fewer than three, or an empty token left by a double space, throws.
        /// </summary>
        protected static void ReadVector3(ref Vector3 vector, XmlReader node)
        {
            char[] delim = new char[1] { ' ' };
            string[] strings = node.ReadContentAsString().Split(delim);

            vector.X = float.Parse(strings[0], System.Globalization.CultureInfo.InvariantCulture);
            vector.Y = float.Parse(strings[1], System.Globalization.CultureInfo.InvariantCulture);
            vector.Z = float.Parse(strings[2], System.Globalization.CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Walks the child elements of the component's element and assigns each one whose name
        /// matches a public property of typeinfo, converting the text according to the property's
        /// type. On entry the reader sits on the component's start element. On exit it sits on the
        /// matching end element, which is left for the caller.
        /// </summary>
        protected static void ReadProperties(IComponent cmp, Type typeinfo, XmlReader node)
        {
            node.Read();
            while (node.NodeType != XmlNodeType.EndElement)
            {
                // GetProperty matches the element name exactly and case-sensitively, and an
                // element with no matching property is skipped whole instead of failing the load.
                System.Reflection.PropertyInfo prop_info = typeinfo.GetProperty(node.Name);

                if (prop_info != null)
                {
                    Type prop_type = prop_info.PropertyType;

                    object val = null;
                    if (prop_type == typeof(Vector3))
                    {
                        char[] delim = new char[1] { ' ' };
                        // ReadElementContentAsString and the other ReadElementContent calls also
                        // move the reader past the element, which is what moves the loop forward
                        // in every branch.
                        string[] strings = node.ReadElementContentAsString().Split(delim);

                        float X = float.Parse(strings[0], System.Globalization.CultureInfo.InvariantCulture);
                        float Y = float.Parse(strings[1], System.Globalization.CultureInfo.InvariantCulture);
                        float Z = float.Parse(strings[2], System.Globalization.CultureInfo.InvariantCulture);

                        val = new Vector3(X, Y, Z);
                    }
                    else if (prop_type == typeof(bool))
                    {
                        val = node.ReadElementContentAsBoolean();
                    }
                    else if (prop_type == typeof(RenderLib.DrawGroup))
                    {
                        // Enum text is matched ignoring case, and a name that is not in the enum
                        // throws.
                        val = Enum.Parse(typeof(RenderLib.DrawGroup),
                            node.ReadElementContentAsString(), true);
                    }
                    else if (prop_type == typeof(Priority))
                    {
                        val = Enum.Parse(typeof(Priority),
                            node.ReadElementContentAsString(), true);
                    }
                    else if (prop_type == typeof(int))
                    {
                        val = node.ReadElementContentAsInt();
                    }
                    else if (prop_type == typeof(float))
                    {
                        val = float.Parse(node.ReadElementContentAsString(), System.Globalization.CultureInfo.InvariantCulture);
                    }
                    else if (prop_type == typeof(PlayerIndex))
                    {
                        val = Enum.Parse(typeof(PlayerIndex),
                            node.ReadElementContentAsString(), true);
                    }
                    else if (prop_type == typeof(Microsoft.Xna.Framework.Color))
                    {
                        // The hex text takes no 0x prefix and is split byte by byte: "FF102030"
                        // gives alpha FF, red 10, green 20 and blue 30, each byte being the low
                        // eight bits after its shift.
                        uint val_uint = uint.Parse(node.ReadElementContentAsString(), 
                            System.Globalization.NumberStyles.HexNumber);
                        // the map writes ARGB, as XNA 3.1 packed it
                        val = new Microsoft.Xna.Framework.Color((byte)(val_uint >> 16), (byte)(val_uint >> 8), (byte)val_uint, (byte)(val_uint >> 24));
                    }
                    else
                    {
                        // Any other property type gets the raw string, and SetValue throws if the
                        // property cannot take one.
                        val = node.ReadElementContentAsString();
                    }

                    prop_info.SetValue(cmp, val, null);
                }
                else
                {
                    node.Skip();
                }
            }
        }
    }
}

namespace ComponentLib.Components
{
    public abstract class ICmpLight : IComponent
    {
        /// <summary>
        /// Records with the manager that this component type provides the Light interface.
        /// </summary>
        protected static void RegisterInterface(ComponentType comp_type)
        {
            GameObjectManager comp_mgr = GameObjectManager.Instance;

            comp_mgr.RegisterInterfaceWithComponent(InterfaceID.Light, comp_type);
        }

        /// <summary>
        /// A property cannot be passed by ref, so SubmitLightNode hands this field to the renderer
        /// directly.
        /// </summary>
        internal Microsoft.Xna.Framework.Color colour;
        public Microsoft.Xna.Framework.Color Colour
        {
            get { return colour; }
            set { colour = value; }
        }
    }

    public sealed class CmpLightPoint : ICmpLight
    {
        private static ComponentType type = ComponentType.LightPoint;

        public override ComponentType Type
        {
            get { return type; }
        }

        /// <summary>
        /// Z and W are never set here and stay zero; the whole vector is passed by ref to the
        /// renderer.
        /// </summary>
        private Vector4 param; // x: Fall Off Start Range, y: Max Range

        public float Range
        {
            get
            {
                return param.Y;
            }
            // Lowering the range below the fall-off start pulls the fall-off start down with it,
            // so X never exceeds Y: with a fall-off of 8, setting Range to 5 leaves both at 5.
            set
            {
                param.Y = value;

                if (value < FallOffStartRange)
                {
                    FallOffStartRange = value;
                }
            }
        }

        public float FallOffStartRange
        {
            get
            {
                return param.X;
            }
            // Raising the fall-off start past the range pushes the range up: setting 15 while
            // Range is 10 leaves both at 15, and the nested Range setter then finds no gap and
            // stops. Because ReadProperties applies values in XML order, the order of these two
            // elements can change the result.
            set
            {
                param.X = value;

                if (value > Range)
                {
                    Range = value;
                }
            }
        }

        public static IComponent Create(int object_name_hash)
        {
            return new CmpLightPoint(object_name_hash);
        }

        private CmpLightPoint(int object_name_hash)
        {
            mObjectNameHash = object_name_hash;
        }

        private CmpLightPoint()
        {  }

        public static void Clean(IComponent component)
        {
        }

        public override void Init(XmlReader node)
        {
            ReadProperties(this, typeof(CmpLightPoint), node);
        }

        /// <summary>
        /// Draw is the only message subscribed to here, and it is the only one HandleMessage
        /// answers with OK.
        /// </summary>
        public static void RegisterComponentTypeInfo()
        {
            ICmpLight.RegisterInterface(type);

            GameObjectManager comp_mgr =
                GameObjectManager.Instance;

            comp_mgr.RegisterComponentTypeInfo(type,
                new ComponentCreator(Create),
                new ComponentCleaner(Clean));

            comp_mgr.SubscribeToMessage(type, MessageType.Draw);
        }

        public override MessageResult HandleMessage(MessageType msg, object msg_param)
        {
            MessageResult result = MessageResult.Ignored;
            switch (msg)
            {
                case MessageType.Draw:
                    SubmitLightNode();
                    result = MessageResult.OK;
                    break;
            }

            return result;
        }

        private void SubmitLightNode()
        {
            RenderLib.Renderer renderer = RenderLib.Renderer.Instance;

            // Casts to the concrete CmpEntity to read its position field, so an entity of any
            // other ICmpEntity type fails the cast. The sphere is centred on that position with
            // radius Range.
            CmpEntity entity = (CmpEntity)Entity;
            BoundingSphere bsphere = new BoundingSphere(entity.position, Range);
            renderer.SubmitLightNode(RenderLib.LightType.Point, ref bsphere, ref colour, ref param);
        }
    }
}
