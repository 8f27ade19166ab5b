/*
 * Loads XML maps from the test's data folder into the component library's object manager, then
 * checks what the loaded objects expose and how their components act. The areas covered are
 * interface lookup, message routing, AI choice, collision, avatar animation, lights and pad
 * control. Each test goes through Load, which calls Create, loads a map, asserts that the load
 * succeeded and broadcasts AllObjectsCreated before returning the instance. Objects are found by
 * the hash id of their name from the shared string registry, so Hash, Entity and every
 * QueryInterface call here look objects up the same way.
 */
using System;
using System.IO;
using ComponentLib.Components;
using ComponentLib.ComponentSystem;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using RenderLib;
using SystemLib;
using Xunit;

namespace Matchem.Tests
{
    public class ComponentLibTests
    {
        /// <summary>
        /// Total time is one second and elapsed time is half a second. The expected positions below
        /// are stepped by the elapsed part: a speed-2 chase moves 2 x 0.5 = 1 unit per update.
        /// </summary>
        static readonly GameTime HalfSecond = new GameTime(TimeSpan.FromSeconds(1), TimeSpan.FromMilliseconds(500));

        /// <summary>
        /// Asserting the load result makes a missing or malformed map fail here rather than at a
        /// later lookup. AllObjectsCreated is broadcast only after the whole file has loaded.
        /// </summary>
        static GameObjectManager Load(string map)
        {
            GameObjectManager.Create();
            Assert.True(GameObjectManager.Instance.LoadObjectsFromFile(Path.Combine(AppContext.BaseDirectory, "data", map)));
            GameObjectManager.Instance.BroadcastMessage(MessageType.AllObjectsCreated, null);
            return GameObjectManager.Instance;
        }

        /// <summary>
        /// Tests rely on Register returning the same id for a name that the map loader gave that
        /// object, since every lookup below goes through it.
        /// </summary>
        static int Hash(string name)
        {
            return HashStringRegistry.Instance.Register(name);
        }

        /// <summary>
        /// Tests read and set positions through this interface. The cast needs the object to have
        /// an ICmpEntity.
        /// </summary>
        static ICmpEntity Entity(string name)
        {
            return (ICmpEntity)GameObjectManager.Instance.QueryInterface(Hash(name), InterfaceID.Entity);
        }

        static void GiveAvatar(string name)
        {
            // a 1.5 tall avatar: its bounding radius is 0.75
            AvatarDescription description = new AvatarDescription(new byte[] { 0, 1, 2, 3 });
            // The cast to the concrete class is needed because GenerateAvatar is a
            // CmpRenderableAvatar member, not part of ICmpRenderable.
            CmpRenderableAvatar avatar = (CmpRenderableAvatar)GameObjectManager.Instance.QueryInterface(Hash(name), InterfaceID.Renderable);
            avatar.GenerateAvatar(new AvatarRenderer(description), description);
        }

        [Fact]
        public void AMapFileGivesObjectsWithTheirInterfacesAndProperties()
        {
            GameObjectManager manager = Load("objects.xml");

            Assert.Equal(new Vector3(10, 0, 0), Entity("hunter").Position);
            ICmpRenderable avatar = (ICmpRenderable)manager.QueryInterface(Hash("player"), InterfaceID.Renderable);
            Assert.IsType<CmpRenderableAvatar>(avatar);
            Assert.Equal(DrawGroup.Opaque, avatar.DrawGroup);
            CmpPlayerDescription description = (CmpPlayerDescription)manager.QueryInterface(Hash("player"), InterfaceID.Description);
            Assert.Equal(120, description.MaxHealth);
            Assert.Equal(7, description.AttackPower);
            ICmpAI chase = (ICmpAI)manager.QueryInterface(Hash("hunter"), InterfaceID.AI);
            // The priority comes from the map file; the chaser test below relies on Higher
            // outranking the runaway's High.
            Assert.Equal(Priority.Higher, chase.Priority);
            Assert.Equal(new Color(0x10, 0x20, 0x30, 0xFF), ((ICmpLight)manager.QueryInterface(Hash("lamp"), InterfaceID.Light)).Colour);
            // QueryInterface gives null, rather than throwing, for an interface the object has no
            // component for.
            Assert.Null(manager.QueryInterface(Hash("lamp"), InterfaceID.AI));
            // a renderable without a model name is made and stays modelless
            Assert.Null(((ICmpRenderable)manager.QueryInterface(Hash("lamp"), InterfaceID.Renderable)).ModelName);
        }

        [Fact]
        public void AMapWithAnUnknownComponentTypeFailsAndLeavesItsFileFree()
        {
            // A fresh file name per run keeps runs from sharing the map. The single object, rock,
            // has one component whose type is Cmp:CmpRolling.
            string map = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".xml");
            File.WriteAllText(map, "<XnaContent><Item><Key>rock</Key><Value><Item Type=\"Cmp:CmpRolling\" /></Value></Item></XnaContent>");
            GameObjectManager.Create();

            // ThrowsAny also accepts any subclass of ArgumentException.
            Assert.ThrowsAny<ArgumentException>(() => GameObjectManager.Instance.LoadObjectsFromFile(map));
            File.Open(map, FileMode.Open, FileAccess.ReadWrite, FileShare.None).Close();     // the map's reader is closed
            // Delete runs only once the exclusive open has succeeded, which would fail while a
            // reader still had the file.
            File.Delete(map);
        }

        [Fact]
        public void MessagesReachOnlySubscribedComponentsOfTheAddressedObject()
        {
            GameObjectManager manager = Load("objects.xml");

            // the runaway moves on its Commit, not on Update
            manager.BroadcastMessage(MessageType.Update, HalfSecond);
            Assert.Equal(new Vector3(0, 10, 0), Entity("coward").Position);

            // Each Commit here adds (0, 0, 5) to a runaway's position. Posting reaches only the
            // coward, so the hunter stays put.
            manager.PostMessage(Hash("coward"), MessageType.Commit, ComponentType.AIRunaway);
            Assert.Equal(new Vector3(0, 10, 5), Entity("coward").Position);
            Assert.Equal(new Vector3(10, 0, 0), Entity("hunter").Position);

            // A broadcast reaches both objects, so the hunter, which also carries a runaway
            // component, moves too.
            manager.BroadcastMessage(MessageType.Commit, ComponentType.AIRunaway);
            Assert.Equal(new Vector3(0, 10, 10), Entity("coward").Position);
            Assert.Equal(new Vector3(10, 0, 5), Entity("hunter").Position);
        }

        [Fact]
        public void TheChaserMovesTowardItsTargetWhenItsPriorityIsTheHighest()
        {
            GameObjectManager manager = Load("objects.xml");
            // The AI manager runs on a spare game. Its Update, after the components' own Update,
            // is what applies the winning component's move.
            AIManager.Create(TestGame.Spare());

            manager.BroadcastMessage(MessageType.Update, HalfSecond);
            AIManager.Instance.Update(HalfSecond);

            // hunter: chase (Higher x distance 10, capped at 5) beats runaway (High): one step of 2 x 0.5 toward the player
            Assert.Equal(new Vector3(9, 0, 0), Entity("hunter").Position);
            // coward: chase (Highest = 0) loses to runaway, which moves it away
            Assert.Equal(new Vector3(0, 10, 5), Entity("coward").Position);

            // a chaser on its target stays where it is
            Entity("hunter").Position = Entity("player").Position;
            // Only the components' Update is rerun; MoveVector is read straight from the chase
            // component.
            manager.BroadcastMessage(MessageType.Update, HalfSecond);
            Assert.Equal(Vector3.Zero, ((CmpAIChase)manager.QueryInterface(Hash("hunter"), InterfaceID.AI)).MoveVector);
        }

        [Fact]
        public void EachCollidableReactsToThePlayerAsItsNameSays()
        {
            GameObjectManager manager = Load("collisions.xml");
            // Every object gets a 0.75 radius, so each expected distance below is a sum of two
            // such radii.
            foreach (string name in new[] { "player", "wall", "ball", "coin", "faraway" })
                GiveAvatar(name);

            // the wall pushes the player out to the sum of both radii
            manager.PostMessage(Hash("wall"), MessageType.Update, HalfSecond);
            Assert.Equal(new Vector3(-0.5f, 0, 0), Entity("player").Position);

            // the ball bounces itself away from the player
            manager.PostMessage(Hash("ball"), MessageType.Update, HalfSecond);
            // 0.75 + 0.75 = 1.5, checked to three decimal places.
            Vector3 away = Entity("ball").Position - Entity("player").Position;
            Assert.Equal(1.5f, away.Length(), 3);

            // the coin in reach disappears, the one out of reach stays
            manager.PostMessage(Hash("coin"), MessageType.Update, HalfSecond);
            manager.PostMessage(Hash("faraway"), MessageType.Update, HalfSecond);
            // Being hidden is how a collected coin shows; its renderable stays queryable.
            Assert.False(((ICmpRenderable)manager.QueryInterface(Hash("coin"), InterfaceID.Renderable)).Visible);
            Assert.True(((ICmpRenderable)manager.QueryInterface(Hash("faraway"), InterfaceID.Renderable)).Visible);
        }

        [Fact]
        public void AnAvatarPlaysAOneOffAnimationEachTimeThenStandsAgain()
        {
            GameObjectManager manager = Load("objects.xml");
            GiveAvatar("player");
            // LoopAnimation is private and is read by reflection through RunningGame.Field.
            CmpRenderableAvatar avatar = (CmpRenderableAvatar)manager.QueryInterface(Hash("player"), InterfaceID.Renderable);

            // The second pass checks that a one-off animation can start again once the first has
            // finished.
            for (int play = 0; play < 2; ++play)
            {
                avatar.ChangeAnimation(AvatarAnimationPreset.Wave, false);
                manager.PostMessage(Hash("player"), MessageType.Update, HalfSecond);
                // After one update only 0.5 s of the wave has passed; four more make 2.5 s, past
                // its end.
                Assert.False(RunningGame.Field<bool>(avatar, "LoopAnimation"));    // still waving
                for (int i = 0; i < 4; ++i)     // the wave lasts two seconds
                    manager.PostMessage(Hash("player"), MessageType.Update, HalfSecond);
                Assert.True(RunningGame.Field<bool>(avatar, "LoopAnimation"));     // standing again
            }
        }

        [Fact]
        public void PointAndDirectionalLightsReachTheRenderersLightQueue()
        {
            // Reading TestGame.Game makes the shared game exist before anything is drawn; the
            // string is discarded.
            TestGame.Game.ToString();
            GameObjectManager manager = Load("objects.xml");
            // The lights are queued by their Draw messages, so both objects are drawn before the
            // renderer is asked for them.
            manager.PostMessage(Hash("lamp"), MessageType.Draw, null);
            manager.PostMessage(Hash("sun"), MessageType.Draw, null);

            LightingInfo lighting = new LightingInfo();
            Vector3 at = Vector3.Zero;
            // at is the point the search works from, here the origin; slot 0 receives the
            // directional sun and slot 1 the lamp.
            Renderer.Instance.FindOneDirectionalAndThreePointLights(lighting, ref at);
            TestGame.RenderToPixels(4, 4);

            Assert.Equal(Vector3.Up, lighting.Positions[0]);
            Assert.Equal(new Color(0xFF, 0x80, 0x00).ToVector3(), lighting.Colours[0]);
            Assert.Equal(new Vector3(3, 4, 0), lighting.Positions[1]);
            Assert.Equal(new Color(0x10, 0x20, 0x30).ToVector3(), lighting.Colours[1]);
            Assert.Equal(5, lighting.Params[1].Y);
        }

        [Fact]
        public void EachRegisteredPadControlsOneControllable()
        {
            // The manager is created with one slot per game action, and only pad One is
            // registered.
            ControllerLib.ControllerManager.Create(TestGame.Spare(), (int)GameAction.Count);
            ControllerLib.ControllerManager.Instance.RegisterController(PlayerIndex.One);
            GameObjectManager manager = Load("controllables.xml");
            Func<string, bool> controlled = name => ((ICmpControllable)manager.QueryInterface(Hash(name), InterfaceID.Controllable)).BeingControlled;

            // Two frames show that the pad assignment made on the first frame holds on the next.
            for (int frame = 0; frame < 2; ++frame)
            {
                manager.BroadcastMessage(MessageType.Update, HalfSecond);
                Assert.True(controlled("first"));
                Assert.False(controlled("second"));     // pad One is taken
                Assert.False(controlled("third"));      // pad Two is not registered
            }
            // Neither controllable moves while the pad gives no input; second keeps its map
            // position of (1, 1, 1).
            Assert.Equal(Vector3.Zero, Entity("first").Position);
            Assert.Equal(Vector3.One, Entity("second").Position);
            // Calling HandleMessage directly shows the component's own answer: OK while it holds a
            // pad, Ignored without one.
            Func<string, MessageResult> update = name => ((IComponent)manager.QueryInterface(Hash(name), InterfaceID.Controllable)).HandleMessage(MessageType.Update, HalfSecond);
            Assert.Equal(MessageResult.OK, update("first"));
            Assert.Equal(MessageResult.Ignored, update("second"));
        }
    }
}
