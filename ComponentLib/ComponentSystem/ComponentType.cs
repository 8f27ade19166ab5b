namespace ComponentLib.ComponentSystem
{
   /// <summary>
   /// Each component is of a distinct type. All supported
   /// component types are help in this enum. The factory
   /// method must be called for each component type.
   /// The index of the component type must grow from 0 to
   /// ComponentType.Count.
   /// The type must be unique for each component type within a range of
   /// step 4. So, there is nore more than 4 components of the same
   /// interface ID for the same game object. Example: There cannot
   /// exist more than 4 light comonents in a game object. The
   /// array (tree) indexed by interface ID has 4 columns that each
   /// refer to a list of component types that implement the same 
   /// interface ID.
   /// </summary>
   public enum ComponentType : int
   {
      /// <summary>
      /// Values run consecutively from 0, because each one is used as an index into arrays sized by
      /// Count in ObjectManagerDB.
      /// </summary>
      Entity = 0,
      LightPoint,
      LightDirectional,
      Renderable,
      RenderableAvatar,
      Movable,
      AIChase,
      AIRunaway,
      CollidablePushBack,
      CollidableDisappear,
      CollidableBounce,
      Controllable,
      PlayerDescription,
      /// <summary>
      /// New component types go above Count. Invalid sits past Count, so it is never a valid index
      /// and can mark empty slots.
      /// </summary>
      Count,
      Invalid,
   }

   /// <summary>
   /// Each component implements a certain interface. This interface
   /// enum must be unique for each component type inside a single
   /// row of the lookup table.
   /// </summary>
   public enum InterfaceID : int
   {
      Entity = 0,
      Light = 1,
      Renderable = 2,
      Movable = 3,
      AI = 4,
      Collidable = 5,
      Controllable = 6,
      Description = 7,
      /// <summary>
      /// Sizes the rows of the interface lookup table and must stay one past the last ID.
      /// </summary>
      Count = 8
   }
   
}
