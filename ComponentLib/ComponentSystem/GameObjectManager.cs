using System;
using System.Collections;
using System.Collections.Generic;
using System.Xml;
using AssetLib;
using Microsoft.Xna.Framework;
using RenderLib;
using SystemLib;
using ComponentLib.Components;

namespace ComponentLib.ComponentSystem
{
	/// <summary>
	/// This singleton class is a central database for all GameObjects in the scene.
	///
	/// IComponent:
	/// - create, destroy: automatically called
	/// - add, remove: must be explicitly called
	/// 
	/// Components are identified by the TypeID of their class. Quering for each 
	/// instance class is very fast because the internal code simply uses a 
	/// dictionary.
	///
	/// Additional interfaces can be queried too. IComponent provides three default
	/// methods.
	/// </summary>
	public sealed class GameObjectManager
	{
		// Static
		private static GameObjectManager instance = null;

		public static GameObjectManager Instance
		{
			get
			{
				return instance;
			}
		}
		/// <summary>
		/// Create must be called at the beginning of the game.
		/// </summary>
		public static void Create()
		{
			// Assign before registering, because every RegisterComponentTypeInfo call goes through
			// Instance.
			instance = new GameObjectManager();
			Instance.RegisterAllComponentTypes();
		}
		/// <summary>
		/// Clean must be called at the end of the game.
		/// 
		/// This additional method is necessary because singletons can not be
		/// simple cleaned up by .NET's Finalize mechanism.
		/// </summary>
		public static void Clean()
		{
			instance = null;
		}

		// Member variables
		private ObjectManagerDB mDatabase = new ObjectManagerDB();
		/// <summary>
		/// One cached enumerator per ComponentType. Null means stale, and GetComponents rebuilds it
		/// lazily.
		/// </summary>
		private IDictionaryEnumerator[] mComponentsByComponentTypeEnumerators = new IDictionaryEnumerator[(int)ComponentType.Count];

		private GameObjectManager()
		{
		}
		/// <summary>
		/// Reset must be called whenever a new scene is loaded.
		/// </summary>
		public void Reset()
		{
			// Cached enumerators refer to the old dictionaries, so all of them are dropped with
			// the data.
			mDatabase.Reset();

			for (int i = 0; i < (int)ComponentType.Count; ++i)
			{
				InvalidateComponentsByComponentTypeEnumerator((ComponentType)i);
			}
		}
		private void RegisterAllComponentTypes()
		{
			// Each call fills the creator table, interface table and message subscriptions for its
			// type. A type missing from this list cannot be created from a file or receive
			// messages.
			CmpEntity.RegisterComponentTypeInfo();

			CmpLightPoint.RegisterComponentTypeInfo();
			CmpLightDirectional.RegisterComponentTypeInfo();
			CmpRenderable.RegisterComponentTypeInfo();
			CmpRenderableAvatar.RegisterComponentTypeInfo();

			CmpMovable.RegisterComponentTypeInfo();

			CmpAIChase.RegisterComponentTypeInfo();
			CmpAIRunaway.RegisterComponentTypeInfo();

			CmpCollidablePushback.RegisterComponentTypeInfo();
			CmpCollidableDisappear.RegisterComponentTypeInfo();
			CmpCollidableBounce.RegisterComponentTypeInfo();

			CmpControllable.RegisterComponentTypeInfo();

			CmpPlayerDescription.RegisterComponentTypeInfo();
		}
		// This method loads objects from a file and places them in the active
		// database. It is generally used at the start of a game and after a save game
		// is pulled off the disk.
		public bool LoadObjectsFromFile(string filename)
		{
			System.Xml.XmlReaderSettings settings = new XmlReaderSettings();

			// Fragment lets the file hold several top-level elements.
			settings.ConformanceLevel = ConformanceLevel.Fragment;
			settings.IgnoreComments = true;
			settings.IgnoreWhitespace = true;

			using XmlReader reader = XmlReader.Create(filename, settings);

			if (reader == null)
			{
				return false;
			}

			while (reader.Read())
			{
				if (reader.IsStartElement() &&
					String.Equals(reader.Name, "Key", StringComparison.OrdinalIgnoreCase))
				{
					// ObjectCreated is posted only after CreateObject has consumed all Item
					// elements of this object.
					int hash=CreateObject(reader);

					// Once we use all the xml for this object, send it a message
					PostMessage(hash,MessageType.ObjectCreated,null);
				}
			}
			reader.Close();
			return true;
		}
		// reads off the remainder of the node in a verbose way
		private IComponent CreateComponent(int object_name_hash, XmlReader node)
		{
			string element_content = node.GetAttribute("Type");
			// Keeps the text after the last ":Cmp", e.g. "x:CmpAIChase" gives "AIChase", parsed
			// case-insensitively. Without ":Cmp", LastIndexOf gives -1, so the first three
			// characters are cut.
			element_content = element_content.Substring(element_content.LastIndexOf(":Cmp") + 4);
			ComponentType component_type = (ComponentType)Enum.Parse(typeof(ComponentType), element_content, true);

			IComponent component = mDatabase.ComponentTypeInfos[(int)component_type].mCreator(object_name_hash);

			if (component != null)
			{
				component.Init(node);
			}
			return component;
		}
		// reads off the remainder of the node, and it will read the object name in a simple way
		int CreateObject(XmlReader node)
		{
			// Consumes the Key element, leaving the reader on the Item elements that follow.
			string key = node.ReadElementContentAsString();
			int name=HashStringRegistry.Instance.Register(key);

			// For an existing object nothing is read here. The caller's loop acts only on Key
			// elements, so its Items are passed over and no components are added twice.
			if (!DoesObjectExist(name))
			{
				while (node.Read())
				{
					if (node.NodeType == System.Xml.XmlNodeType.EndElement && String.Equals("Item", node.Name, StringComparison.OrdinalIgnoreCase))
					{
						break;
					}
					if (node.IsStartElement())
					{
						if (node.Name.Equals("Item"))
						{
							IComponent new_component = CreateComponent(name, node);
							AddComponentToDB(name, new_component);
						}
					}
				}
			}
			return name;
		}
		internal void RegisterComponentTypeInfo(ComponentType component_type, ComponentCreator create_method, ComponentCleaner cleaning_method)
		{
			mDatabase.ComponentTypeInfos[(int)component_type] = new ComponentTypeInfo(create_method, cleaning_method);
		}
		internal void RegisterInterfaceWithComponent(InterfaceID interface_id, ComponentType component_type)
		{
			// add this ComponentType to the variable number of 
			// ComponentTypes that implement this IntefaceID
			for (int index = 0; index < mDatabase.MaxComponentTypesPerInterfaceID; ++index)
			{
				ComponentType val = mDatabase.InterfaceIDToComponentTypes[(int)interface_id, index];
				if (ComponentType.Invalid == val)
				{
					mDatabase.InterfaceIDToComponentTypes[(int)interface_id, index] = component_type;
					break;
				}
			}
		}
		internal void SubscribeToMessage(ComponentType component_type, MessageType message_type)
		{
			mDatabase.SubscribedComponentTypes[(int)message_type, (int)component_type] = true;
		}

		// Database manipulation methods
		public void AddComponentToDB(int object_name_hash, IComponent cmp)
		{
			Dictionary<int, IComponent> d = mDatabase.ComponentTypeToComponents[(int)cmp.Type];
			// Dictionary.Add throws if the object already has a component of this type, so each
			// object holds at most one component per type.
			d.Add(object_name_hash, cmp);
			InvalidateComponentsByComponentTypeEnumerator(cmp.Type);
		}
		private bool RemoveComponentFromDB(int oid, IComponent cmp)
		{
			mDatabase.ComponentTypeToComponents[(int)cmp.Type].Remove(oid);
			InvalidateComponentsByComponentTypeEnumerator(cmp.Type);
			return true;
		}
		private bool DoesObjectExist(int object_name_hash)
		{
			// Anyone can test this because every game object has an Entity
			return mDatabase.ComponentTypeToComponents[(int)ComponentType.Entity].ContainsKey(object_name_hash);
		}
		public IComponent QueryInterface(int object_name_hash, InterfaceID interface_id)
		{
			// The algorithm is simple, but the data structures make it obscure
			// 0) Predeclare the component we want to return
			// 1) Iterate over the array of pointers to the component's interfaces
			// 2) Paranoia: if you ever encounter an invalid ComponentType (as opposed to 
			//    a valid ComponentType or NULL) break from the loop
			// 3) Extract the component out of the ComponentType->IComponent hashmap
			// 4) If the Component is non-NULL, break from the loop
			//    otherwise continue iterating until no more valid ComponentTypes are found
			IComponent c = null;
			// Returns the first match in interface registration order. Slots are filled
			// contiguously, so the first Invalid ends the search.
			for (int component_type_index = 0; component_type_index < mDatabase.MaxComponentTypesPerInterfaceID; ++component_type_index)
			{
				ComponentType component_type = mDatabase.InterfaceIDToComponentTypes[(int)interface_id, component_type_index];

				if (component_type == ComponentType.Invalid)
					break;
				Dictionary<int, IComponent> icmp_map = mDatabase.ComponentTypeToComponents[(int)component_type];
				if (icmp_map.Count > 0)
				{
					if (icmp_map.TryGetValue(object_name_hash, out c) && c != null)
						break;
				}
			}
			return c;
		}
		public IDictionaryEnumerator GetComponents(ComponentType component_type)
		{
			int index = (int)component_type;
			// Returns the shared cached enumerator, reset on every call. Two callers iterating the
			// same type at once share one position.
			if (mComponentsByComponentTypeEnumerators[index] == null)
			{
				mComponentsByComponentTypeEnumerators[index] = mDatabase.ComponentTypeToComponents[index].GetEnumerator();
			}
			mComponentsByComponentTypeEnumerators[(int)component_type].Reset();
			return mComponentsByComponentTypeEnumerators[(int)component_type];
		}
		public List<IDictionaryEnumerator> GetComponents(InterfaceID interface_id)
		{
			List<IDictionaryEnumerator> ret = new List<IDictionaryEnumerator>();
			// get a list of component types
			List<ComponentType> cmp_types = new List<ComponentType>();
			for (int i = 0; i < mDatabase.MaxComponentTypesPerInterfaceID; i++)
			{
				if (ComponentType.Invalid != mDatabase.InterfaceIDToComponentTypes[(int)interface_id, i])
				{
					cmp_types.Add(mDatabase.InterfaceIDToComponentTypes[(int)interface_id, i]);
				}
			}
			for (int i = 0; i < cmp_types.Count; i++)
			{
				int index = (int)cmp_types[i];
				if (mComponentsByComponentTypeEnumerators[index] == null)
				{
					mComponentsByComponentTypeEnumerators[index] = mDatabase.ComponentTypeToComponents[index].GetEnumerator();
				}
				mComponentsByComponentTypeEnumerators[(int)cmp_types[i]].Reset();
				ret.Add(mComponentsByComponentTypeEnumerators[(int)cmp_types[i]]);
			}
			return ret;
		}

		public void RenameObject(string oldObjectName,string newObjectName)
		{
			int oldhash = oldObjectName.GetHashCode();
			int newhash = newObjectName.GetHashCode();

			HashStringRegistry.Instance.Unregister(oldhash);
			// harvest all these enumerators
			for (int i = 0; i < (int)InterfaceID.Count; i++)
			{
				// A type implementing several interfaces is visited once per interface. After its
				// first move its hash is newhash, so it is not matched again.
				List<IDictionaryEnumerator> tlist = GetComponents((InterfaceID)i);

				// Store all the changed components in a temporary list to avoid modifications
				// while enumerating
				List<IComponent> templist = new List<IComponent>();
				for (int a = 0; a < tlist.Count; a++)
				{
					while (tlist[a].MoveNext())
					{
						if (((IComponent)tlist[a].Value).ObjectNameHash == oldhash)
						{
							((IComponent)tlist[a].Value).ObjectNameHash = newhash;
							templist.Add(((IComponent)tlist[a].Value));
						}
						// This is a little hack for AI. If they happen to have
						// targeted an object while that object has changed names,
						// let them know. This allows them to keep the target active.
						if (i == (int)InterfaceID.AI)
						{
							if (((ICmpAI)tlist[a].Value).TargetName == oldObjectName)
							{
								((ICmpAI)tlist[a].Value).TargetName = newObjectName;
							}
						}
					}
				}
				// Now that they have all been detected, change their entry in the map
				for (int f = 0; f < templist.Count; f++)
				{
					// Collected first because the dictionaries cannot change while being
					// enumerated. Add throws if the new name already has a component of that type.
					AddComponentToDB(newhash, templist[f]);
					RemoveComponentFromDB(oldhash, templist[f]);
				}
				templist.Clear();
			}
			HashStringRegistry.Instance.Register(newObjectName);
		}

		public void DeleteObject(string ObjectName)
		{
			HashStringRegistry.Instance.Unregister(ObjectName.GetHashCode());

			// Remove on a missing key does nothing, so every type can be tried.
			for (int i = 0; i < (int)ComponentType.Count; i++)
			{
				DeleteComponent(ObjectName, (ComponentType)i);
			}

			// invalidate any target in the ai
			List<IDictionaryEnumerator> tlist = GetComponents(InterfaceID.AI);

			for (int a = 0; a < tlist.Count; a++)
			{
				while (tlist[a].MoveNext())
				{
					if (((ICmpAI)tlist[a].Value).TargetName == ObjectName)
					{
						((ICmpAI)tlist[a].Value).TargetName = "";
					}
				}
			}
		}
		public void DeleteComponent(string ObjectName, ComponentType ctype)
		{
			mDatabase.ComponentTypeToComponents[(int)ctype].Remove(ObjectName.GetHashCode());
			InvalidateComponentsByComponentTypeEnumerator(ctype);
		}

		public bool CreateObject(string ObjectName)
		{
			int tobjecthash = HashStringRegistry.Instance.Register(ObjectName);
			// Fails if the name already has an Entity. Otherwise only an Entity component is
			// created.
			if (DoesObjectExist(tobjecthash)) { return false; }
			else
			{
				ComponentType ctype = ComponentType.Entity;
				return CreateComponent(tobjecthash, ctype);
			}
		}
		public bool CreateComponent(int tobjecthash,ComponentType ctype)
		{
			IDictionaryEnumerator tenum = GetComponents(ctype);

			while (tenum.MoveNext())
			{
				if (((IComponent)tenum.Value).ObjectNameHash == tobjecthash) { return false; }
			}
			IComponent tcmp=mDatabase.ComponentTypeInfos[(int)ctype].mCreator(tobjecthash);
			AddComponentToDB(tobjecthash, tcmp);
			return true;
		}

		/// <summary>
		/// Not added to the database; the caller must do that.
		/// </summary>
		public IComponent CreateBlankComponent(int tobjecthash, ComponentType ctype)
		{
			return mDatabase.ComponentTypeInfos[(int)ctype].mCreator(tobjecthash);
		}

		// Message methods
		public void PostMessage(int object_name_hash,MessageType msg,object msg_param)
		{
			// Deliver the message to all subscribed components
			for (int i = 0; i < (int)ComponentType.Count; ++i)
			{
				bool subscribed = mDatabase.SubscribedComponentTypes[(int)msg, i];
				if (subscribed)
				{
					// A fresh enumerator, not the cache, so messages do not disturb callers
					// iterating via GetComponents. Cost is linear in the number of components of
					// each subscribed type.
					IDictionaryEnumerator match = mDatabase.ComponentTypeToComponents[i].GetEnumerator();
					while (match.MoveNext())
					{
						IComponent ent = (IComponent)match.Value;

						if (ent.ObjectNameHash == object_name_hash)
						{
							ent.HandleMessage(msg, msg_param);
						}
					}
				}
			}
		}
		public void BroadcastMessage(MessageType msg,object msg_param)
		{
			// Deliver the message to all subscribed components
			for (int i = 0; i < (int)ComponentType.Count; ++i)
			{
				bool subscribed = mDatabase.SubscribedComponentTypes[(int)msg, i];
				if(subscribed)
				{
					IDictionaryEnumerator match = mDatabase.ComponentTypeToComponents[i].GetEnumerator();
					while (match.MoveNext())
					{
						((IComponent)match.Value).HandleMessage(msg, msg_param);
					}
				}
			}
		}

		// Enumerator invalidation
		private void InvalidateComponentsByComponentTypeEnumerator(ComponentType component_type)
		{
			// Null forces GetComponents to build a new enumerator on the next call.
			mComponentsByComponentTypeEnumerators[(int)component_type] = null;
		}
	}
}
