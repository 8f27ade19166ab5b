namespace ComponentLib.ComponentSystem
{
   /// <summary>
   /// Defines message types that components can exchange.
   /// Each component interested into a certain MessageType
   /// has to subscribe to it in the initialization step 
   /// by GameObjectManager.SubscribeToMessage. The MessageType
   /// represents the actions that the message is about.
   /// </summary>
   public enum MessageType : int
   {
      /// <summary>
      /// Sent once per update loop of the game.
      /// </summary>
      Update,

      /// <summary>
      /// Called for each game loop to draw components that are
      /// active and whose associated game object is in visual range.
      /// </summary>
      Draw,

      ObjectCreated,             // a component's game object was added to the game
      AllObjectsCreated,

      /// <summary>
      /// See <see cref="GameObjectManager.CommitAllMessages"/>.
      /// </summary>
      Commit,

      /// <summary>
      /// Sizes the first dimension of the subscription matrix, so new message types must go above
      /// Count to keep the values before it consecutive from 0.
      /// </summary>
      Count, //(5)
      /// <summary>
      /// Lies past Count, so it is never a valid row of the subscription matrix.
      /// </summary>
      Invalid
   }

   /// <summary>
   /// A function in the message mediator returns one of these values
   /// to indicate what happens with the message when a component 
   /// receives it by calling the component's HandleMessage. 
   /// In the end, it indicates if the message was received at all.
   /// </summary>
   public enum MessageResult : int
   {
      /// <summary>
      /// When the message received state was not set by any component
      /// this result is returned to the message sending client.
      /// </summary>
      Ignored,
      /// <summary>
      /// When at least one component receives the message, this
      /// state is the final state.
      /// </summary>
      OK,

      /// <summary>
      /// It should not occur that this state is returned to the
      /// message sender.
      /// </summary>
      error,

      /// <summary>
      /// Same layout as the other enums, with Invalid placed past Count.
      /// </summary>
      Count,
      Invalid
   }
}
