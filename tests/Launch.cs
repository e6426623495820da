using System.Linq;
using System.IO;
using System.Runtime.CompilerServices;
using BindingFlags = System.Reflection.BindingFlags;
using Mimenia.SDK;
using Start;
using Mimenia.SDK.Entities;
using Mimenia.SDK.GUI;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>
    /// Drives the game the way a player does, through the pointer and the engine loop. Tests share
    /// the game's statics, so the assembly turns off parallel test runs.
    /// </summary>
    public class Launch
    {
        /// <summary>
        /// Only non-public statics: every field read with these flags must be private or internal.
        /// </summary>
        const System.Reflection.BindingFlags Statics = System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic;

        /// <summary>Starts the game as a new run of the start does: a profile folder of its own, no profile cached, the random numbers from their first seed, no tutorial running, no customer waiting, no saving blocked by a cloud save left in preview and no scene object listening from an earlier boot.</summary>
        /// <param name="sameProfile">the game started again on the same device: the last run's profile folder is kept</param>
        public static void Boot(bool sameProfile = false)
        {
            // Tutorials left running by the last test would block saving, so they are stopped
            // before anything else.
            BreakTutorials();
            // These customer lists are static and outlive the scene, so they are emptied before
            // the new town spawns its own customers.
            foreach (var customers in new[] { typeof(EntityCustomer), typeof(EntityCitizen) }) ((System.Collections.IList)customers.GetField("CurrentCustomers", Statics).GetValue(null)).Clear();
            typeof(Payment).GetProperty("DidPaid").SetValue(null, false);
            // A delegate built again for the same static method compares equal, so this removes
            // the preview's save block. When none is subscribed, the removal does nothing.
            Player.CanSave -= (Player.CanSaveDelegate)System.Delegate.CreateDelegate(typeof(Player.CanSaveDelegate), typeof(ProfileLoader), "DisabeSaves");
            // A fresh random folder per boot keeps one test's profile out of the next. sameProfile
            // keeps the last folder, so the save written before stays readable.
            if (!sameProfile) Application.persistentDataPath = Path.Combine(Path.GetTempPath(), "game-tests", Path.GetRandomFileName());
            Mimenia.SDK.Networking.ServerDataTransfer.lastUID = string.Empty;
            Game.Boot();
            // ReferenceEquals skips Unity's overloaded ==, so only a player reference that was
            // never set stops the sweep.
            if (!ReferenceEquals(Player.Current, null)) DropListeners();
        }

        /// <summary>Drops from the game's statics what the last game's destroyed scene objects left there, as a new process would not have it: every static event's or delegate's handlers whose target is (or whose closure holds) a destroyed object or an entity of a destroyed controller (one whose teardown stopped at an exception), the handlers each new bonus dropper adds that read its static Instance (so the last game's ones would drop again), and the save sections (PlayerData) bound to one.
        /// Only after a game has run in this process: a static constructor run by this reading finds the last game's player, as the game's own code would.</summary>
        static void DropListeners()
        {
            var game = typeof(Player).Assembly;
            var types = new System.Collections.Generic.HashSet<System.Type>();
            // Each type's base chain within the game assembly is walked, so statics declared on
            // base classes are read too. The HashSet reads each type once.
            foreach (var type in game.GetTypes())
                for (var t = type; t != null && t.Assembly == game; t = t.BaseType)
                    if (!t.ContainsGenericParameters && !t.IsDefined(typeof(CompilerGeneratedAttribute), false)) types.Add(t);
            foreach (var field in types.SelectMany(t => t.GetFields(Statics | BindingFlags.Public | BindingFlags.DeclaredOnly)))
            {
                // Init-only fields are left alone and only assignable delegate fields are
                // rewritten. A null field yields no handlers and is skipped.
                var handlers = typeof(System.Delegate).IsAssignableFrom(field.FieldType) && !field.IsInitOnly ? (System.Delegate)field.GetValue(null) : null;
                // Combine keeps the handlers' order. With every handler dropped, it gives null, as
                // an event nobody subscribed to has. Lambdas' DeclaringType is a closure class, so
                // its DeclaringType is compared with ToolsDropper.
                if (handlers != null) field.SetValue(null, System.Delegate.Combine(handlers.GetInvocationList().Where(h => !Dead(h) && h.Method.DeclaringType.DeclaringType != typeof(ToolsDropper)).ToArray()));
            }
            var sections = (System.Collections.IDictionary)typeof(PlayerData).GetField("CustomSerializers", Statics).GetValue(null);
            // The keys are copied first because removing from the dictionary while enumerating its
            // Keys would throw.
            foreach (var key in new System.Collections.ArrayList(sections.Keys))
                if (Dead(sections[key])) sections.Remove(key);
        }

        /// <summary>Whether a handler's target, or what a save section or a closure holds, is a destroyed scene object.</summary>
        static bool Dead(object held, int depth = 0)
        {
            // Unity's == reports a destroyed object as null. An entity whose Controller is gone
            // also counts, since its controller's teardown stopped partway.
            if (held is Object) return (Object)held == null || held is EntityBase && ((EntityBase)held).Controller == null;
            // One dead target is enough to mark the delegate, and every handler it holds goes with
            // it.
            if (held is System.Delegate) return ((System.Delegate)held).GetInvocationList().Any(h => Dead(h.Target, depth + 1));
            // At depth 0 the held object's own fields are searched; below that, only
            // compiler-generated closures. The depth limit of 5 stops reference cycles. A static
            // handler's null target counts as live.
            return held != null && depth < 5 && (depth == 0 || held.GetType().IsDefined(typeof(CompilerGeneratedAttribute), false))
                && held.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).Any(f => Dead(f.GetValue(held), depth + 1));
        }

        /// <summary>What the player sees on screen: a serialized part of a window, panel or view.</summary>
        public static T Part<T>(object owner, string name)
        {
            // DeclaredOnly with a walk up the base types also finds private fields of base
            // classes, which GetFields on the derived type does not return.
            for (var t = owner.GetType(); t != null; t = t.BaseType)
            {
                var f = t.GetField(name, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.DeclaredOnly);
                if (f != null) return (T)f.GetValue(owner);
            }
            // A renamed or removed serialized field fails the test here, by name, instead of with
            // a null further on.
            throw new System.MissingFieldException(owner.GetType().Name, name);
        }

        /// <summary>A new run of the start, played for the given seconds, with the first day's welcome read and closed by its "next" button.</summary>
        public static void Play(float seconds = 5f)
        {
            Boot();
            EngineLoop.Run(seconds);
            // The welcome may already be gone, so "next" is tapped only while it shows.
            if (UITutorialInterface.IsOpen()) Pointer.Click(UITutorialInterface.NextButton.gameObject);
            EngineLoop.Run(1f);
        }

        public static T Window<T>() where T : WindowBase { return GUIManager.Instance.GetWindow<T>(); }

        /// <summary>The player comes back to the same profile after the given days away, and closes the shop the unfinished lessons open.</summary>
        public static void Return(int daysAway = 0)
        {
            // Save, then read back what was stored, so only the "last" entry is rewritten and the
            // rest of the save stays as the game wrote it.
            Player.Current.Save(true);
            Mimenia.SDK.Networking.ServerDataTransfer.getDataFromPref(Player.Sole, "data_0");
            var save = new System.Collections.Generic.Dictionary<string, string>(Mimenia.SDK.Networking.ServerDataTransfer.lastLoadedData);
            // "last" holds local time as DateTime.ToBinary. Moving it back daysAway days makes the
            // next boot count that long an absence.
            save["last"] = System.DateTime.Now.AddDays(-daysAway).ToBinary().ToString();
            Mimenia.SDK.Networking.ServerDataTransfer.SaveDataOnPref(Player.Sole, save, "data_0");
            PlayerPrefs.Save();
            // Boot(true) keeps the profile folder, so the edited save is what loads.
            Boot(true);
            EngineLoop.Run(5f);
            // The unfinished lessons start again on load and open the shop. They are stopped, and
            // the shop they opened is closed.
            BreakTutorials();
            Click(Window<ShopWindow>(), "closeButton");
            EngineLoop.Run(1f);
        }

        /// <summary>A setup shortcut: the player is given the experience of the levels up to the given one, shown nowhere.</summary>
        public static void ReachLevel(int level)
        {
            while (Player.Current.level < level) Player.Current.Items.AddItem(ItemDatabase.instance.expId, PlayerExperience.maxExp, null, Mimenia.SDK.Plugins.StatisticTag.NONE, Mimenia.SDK.Items.ProcessMethod.Reject, Mimenia.SDK.Items.DisplayType.Hidden);
        }

        /// <summary>How many of an item the player holds.</summary>
        public static int Count(string item) { return Player.Current.Items.ItemCount(ItemDatabase.instance.GetByName(item).id); }

        /// <summary>The player taps a button of a window, panel or view.</summary>
        public static void Click(object owner, string button)
        {
            Pointer.Click(Part<Component>(owner, button).gameObject);
            // One frame lets the click's handlers run before the caller looks at the result.
            EngineLoop.Frame();
        }

        /// <summary>The player taps an entity on the map, once nothing walking stands in front of it: a touch on the screen where the camera shows it.</summary>
        public static void Tap(EntityBase entity)
        {
            // The wait aims at the same world point the tap uses, and counts a hit on any child of
            // the view object.
            WaitClear(entity.ViewObjectWorldPosition, entity.ViewObject.transform);
            Tap(entity.ViewObjectWorldPosition);
        }

        /// <summary>The player drags the map to a thing lying on it (a gift box) and taps it where it shows (its middle, or a corner of its top when a building stands before the middle), once nothing walking stands in front of it.</summary>
        public static void Tap(Transform thing)
        {
            Scroll(thing.position);
            var camera = GameCamera.instance.camera;
            var box = thing.GetComponentInChildren<Collider>().bounds;
            // Four points at 0.9 of the half-extents, near the top corners but inside the
            // collider. For a box centred at 0 with extents (1,1,1), they are (±0.9, 0.9, ±0.9).
            var corners = new[] { -0.9f, 0.9f }.SelectMany(x => new[] { -0.9f, 0.9f }.Select(z => box.center + Vector3.Scale(box.extents, new Vector3(x, 0.9f, z))));
            RaycastHit hit;
            // The first point whose ray reaches the thing is used, the middle first. When none
            // does, the middle is tapped anyway.
            var spot = new[] { box.center }.Concat(corners).Where(p => Physics.Raycast(camera.ScreenPointToRay(camera.WorldToScreenPoint(p)), out hit, 1000f, LayersManager.clickable) && hit.transform.IsChildOf(thing)).DefaultIfEmpty(box.center).First();
            WaitClear(spot, thing);
            Tap(spot);
        }

        public static void Tap(Vector3 world)
        {
            var camera = GameCamera.instance;
            Pointer.Press(camera.gameObject, camera.camera.WorldToScreenPoint(world));
            Pointer.Release();
            // Two frames let the press and release go through input and the tap's reaction.
            EngineLoop.RunFrames(2);
        }

        public static Vector2 Screen(Vector3 world) { return GameCamera.instance.camera.WorldToScreenPoint(world); }

        /// <summary>The player drags a card of a window (a shop card) to the given places of the map, holding it a moment over each as a finger does, and lets go.</summary>
        public static void Drag(Component card, params Vector3[] over) { Drag(card, over, null); }

        /// <summary>The player drags a card of a window (a recipe, a basket) over the given entities, holding it over each till nothing walking stands in front of it, and lets go.</summary>
        public static void Drag(Component card, params EntityBase[] over) { Drag(card, over.Select(e => e.ViewObjectWorldPosition).ToArray(), over); }

        static void Drag(Component card, Vector3[] places, EntityBase[] entities)
        {
            // The press point on the card doesn't matter. The 100-pixel move on each axis starts
            // the drag before the card goes over the map.
            Pointer.Press(card.gameObject, new Vector2(100, 100));
            Pointer.Move(new Vector2(200, 200));
            for (int i = 0; i < places.Length; i++)
            {
                Pointer.Move(Screen(places[i]));
                // While the card is over an entity, the hold lasts until no walker stands between
                // the camera and it.
                if (entities != null) WaitClear(places[i], entities[i].ViewObject.transform);
                EngineLoop.Run(0.5f);
            }
            Pointer.Release();
            EngineLoop.RunFrames(2);
        }

        /// <summary>The player taps an entity, and again a moment later while something else stood in the way, until what the tap opens shows.</summary>
        public static void TapUntil(EntityBase entity, System.Func<bool> shown)
        {
            // At most 10 taps with 0.5 s between them, each also waiting for a clear view. The
            // loop stops as soon as shown() holds.
            for (int i = 0; i < 10 && !shown(); i++)
            {
                if (i > 0) EngineLoop.Run(0.5f);
                Tap(entity);
            }
            // The final check fails the test when nothing opened after the last tap.
            Xunit.Assert.True(shown());
        }

        /// <summary>The player opens the port's land: taps the captain waiting there, pays in the area's unlock window his tap opens, and taps him again once the unlock's time is out; the camera shows his joy a moment.</summary>
        public static void OpenPort()
        {
            var captain = Player.Current.Entities.GetEntity<EntityCaptain>();
            var offer = Window<UIExtendBigAreaInterface>();
            TapUntil(captain, () => offer.IsOpened);
            Click(offer, "okButton");
            // 31 s of game time lets the unlock's time run out before the captain is tapped again.
            EngineLoop.Run(31f);
            Tap(captain);
            EngineLoop.Run(2f);
        }

        /// <summary>The player drags a window's item to a point of the screen: the drag begins a few pixels from where it was pressed.</summary>
        public static void Drag(GameObject item, Vector2 to)
        {
            Pointer.Press(item, item.transform.position);
            // The 10-pixel nudge starts the drag at the item before the jump to the target point.
            Pointer.Move((Vector2)item.transform.position + new Vector2(10, 0));
            Pointer.Move(to);
            EngineLoop.RunFrames(2);
            Pointer.Release();
            EngineLoop.Run(1f);
        }

        /// <summary>The player drags the map until the given place is in the middle of the screen.</summary>
        public static void Scroll(Vector3 world)
        {
            var camera = GameCamera.instance;
            Pointer.Press(camera.gameObject, camera.camera.WorldToScreenPoint(world));
            // Pressing on the point's screen position and letting go at the screen's middle moves
            // the map by that difference.
            Pointer.Move(new Vector2(UnityEngine.Screen.width, UnityEngine.Screen.height) / 2);
            Pointer.Release();
            EngineLoop.RunFrames(2);
        }

        /// <summary>The cards a feed window shows: its recipes, or its basket (item -1).</summary>
        public static SowItemPrefab Card(WindowBase window, int item)
        {
            // Single fails when no card, or more than one, has the item.
            return window.GetComponentsInChildren<SowItemPrefab>().Single(c => c.ItemId == item);
        }

        /// <summary>The player opens the shop from the HUD on a tab and finds the card of a building.</summary>
        public static ShopItem ShopCard(string name, int tab)
        {
            Click(UIMainInterface.MainInterface, "shopButton");
            var shop = Window<ShopWindow>();
            // Tabs are counted in the order their TabItem components appear under the shop.
            Click(shop.GetComponentsInChildren<TabItem>()[tab], "button");
            // Cards with no entity are skipped, so the name comparison never reads a null entity.
            return shop.items.GetComponentsInChildren<ShopItem>().First(c => c.entity != null && c.entity.name == name);
        }

        /// <summary>The player opens the shop, picks the tab and drags the building's card onto the map at the place.</summary>
        public static void Buy(string name, int tab, Vector3 place) { Drag(ShopCard(name, tab), place); }

        /// <summary>The player taps bare ground at a point of the map, once no walker stands in the way.</summary>
        public static void TapGround(Vector3 world)
        {
            WaitClear(world);
            Tap(world);
        }

        /// <summary>Waits (about 3.3 s of game time at most: 50 times 2 frames) until a tap at a point would touch the given object first, or bare ground when none is given: a walker in the way passes.</summary>
        public static void WaitClear(Vector3 world, Transform target = null)
        {
            var camera = GameCamera.instance.camera;
            RaycastHit hit;
            for (int i = 0; i < 50; i++)
            {
                // When the ray hits something, the view is clear only if the hit belongs to the
                // target. When it hits nothing, it is clear only if no target was given, meaning
                // bare ground.
                if (Physics.Raycast(camera.ScreenPointToRay(camera.WorldToScreenPoint(world)), out hit, 1000f, LayersManager.clickable) ? target != null && hit.transform.IsChildOf(target) : target == null) return;
                // After 50 tries the method returns without failing, and the tap that follows
                // shows what is in the way.
                EngineLoop.RunFrames(2);
            }
        }

        /// <summary>Stops the tutorials that are running, so that saving is not blocked.</summary>
        public static void BreakTutorials()
        {
            var running = (System.Collections.Generic.List<Mimenia.SDK.Tutorial.Tutorial>)typeof(Tutorials).GetField("Active", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic).GetValue(null);
            // The list is copied because Break may remove the tutorial from Active while it is
            // being enumerated.
            foreach (var tutorial in running.ToArray()) tutorial.Break();
        }

        [Fact]
        public void J1_LaunchTheGame()
        {
            Boot();
            // The preloader is found before it is destroyed, so its progress and tip can be
            // checked in the first frames.
            var preloader = Object.FindObjectOfType<global::Preloader>();
            EngineLoop.RunFrames(2);
            Assert.NotEqual(0f, preloader.Progressbar.localScale.x);
            Assert.StartsWith("Tip: ", preloader.LoadingText.text);
            EngineLoop.Run(10f);
            Assert.Same(ItemDatabase.instance, DataManager.items);
            Assert.True(Player.Current.Loaded);
            // Unity's == with null confirms the preloader has been destroyed once loading ends.
            Assert.True(preloader == null);
            Assert.True(SceneManager.GetSceneByName(Game.AdditiveScene).isLoaded);
        }
    }
}
