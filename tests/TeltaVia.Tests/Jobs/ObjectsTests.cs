/*
 * Exercises the objects list and its devices against the server state after sign-in. The tests go
 * through menu commands, forms and selection pages, then read back both the server's JSON and the
 * app's preferences. After each switch, add or delete, the active device is checked in two places:
 * the IActiveDevice resolved from the container and the preference under DeviceIdKey. The
 * synchronisation tests call SynchronizeActiveDeviceAsync through Sync, which starts it inside
 * _app.Do and polls until the task completes.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using Autofac;
using MonkeyCache.FileStore;
using Server;
using TeltaVia.Exceptions;
using TeltaVia.Services.Device;
using TeltaVia.ViewModels;
using TeltaVia.ViewModels.Devices;
using TeltaVia.ViewModels.Events;
using TeltaVia.ViewModels.Settings.Auth;
using TeltaVia.ViewModels.State;
using TeltaVia.ViewModels.Tooltip;
using TeltaVia.Views;
using TeltaVia.Views.State;
using TeltaVia.Views.Tooltip;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xunit;

namespace TeltaVia.Tests.Jobs
{
    /// <summary>
    /// Vehicles and devices: the objects list and the active device, the next device from the State tab, adding a
    /// car, a motorbike and a beacon, renaming and deleting.
    /// </summary>
    [Collection(AppCollection.Name)]
    public class ObjectsTests
    {
        /// <summary>
        /// Preference key under which the app keeps the active device's id. The tests read it to
        /// see which device became active.
        /// </summary>
        private const string DeviceIdKey = "TeltaVia.Services.Device.ActiveDevice.DeviceId";

        private readonly AppFixture _app;

        public ObjectsTests(AppFixture app)
        {
            _app = app;
        }

        [Fact]
        public void ChoosingADeviceInTheListMakesItActiveOnEveryTab()
        {
            _app.SignIn();
            var list = OpenCars();
            // Objects and devices share one flat list, each object followed by its devices. Here
            // o2 holds d3, and o1 holds d1 and d2.
            Assert.Equal(new[] { "Мотоцикл", "Мотосигнализация", "Лада Веста", "Сигнализация", "Маяк" },
                list.ObjectOrDevices.Select(r => r.Name));
            Assert.True(Device(list, "d1").IsSelected);
            // A value is stored under a test key in both Preferences and the MonkeyCache Barrel.
            // The asserts after the tap show that choosing another device clears both.
            Preferences.Set("TeltaVia.Tests.OfTheCar", "1");
            Barrel.Current.Add("TeltaVia.Tests.OfTheCar", 1, TimeSpan.FromDays(1));

            _app.Tap(list.SelectDeviceCommand, Device(list, "d2"));

            Assert.Equal("d2", Preferences.Get(DeviceIdKey, null));
            Assert.Null(Preferences.Get("TeltaVia.Tests.OfTheCar", null));
            Assert.False(Barrel.Current.Exists("TeltaVia.Tests.OfTheCar"));
            // The phone number now comes from d2.
            Assert.Equal("79991112244", ActiveDevice.PhoneNumber);
            Assert.Equal(new[] { "d2" }, list.ObjectOrDevices.Where(r => r.IsSelected).Select(r => r.DeviceId));
            _app.Do(() => _app.Activity.OnBackPressed());
            var state = _app.ViewModel<StatePageViewModel>();
            // The State tab reloads for d2. Its satellite count of 6 tells it apart from d1's 9.
            _app.WaitUntil(() => Satellites(state) == "6", "the beacon's state");
            // The vehicle name does not change, because d2 belongs to the same object as d1.
            Assert.Equal("Лада Веста", state.VehicleName);
            // The State page's parent is the HomePage, whose second child is the events tab.
            var home = (HomePage)_app.Page.Parent;
            _app.Do(() => home.CurrentPage = home.Children[1]);
            var events = (EventsPageViewModel)home.Children[1].BindingContext;
            Assert.Equal(new[] { "Нет связи с GSM-сетью" }, events.Events.Select(e => e.Name));
            // Opening the events tab shows a tooltip, which is dismissed here with its OK command.
            _app.WaitUntil(() => _app.Page is TooltipEventsPage, "the events tooltip");
            _app.Tap(_app.ViewModel<TooltipEventsPageViewModel>().TooltipOkCommand);
        }

        [Fact]
        public void TheStateTabSwitchesToTheNextDeviceOfTheObjectAndWrapsRound()
        {
            _app.SignIn();
            var state = _app.ViewModel<StatePageViewModel>();
            // Waits until the object is known to have another device and the command accepts a
            // tap.
            _app.WaitUntil(() => state.HasNextDevice && state.SwitchToNextDevice.CanExecute(null), "the next-device button");

            _app.Tap(state.SwitchToNextDevice);

            _app.WaitUntil(() => Satellites(state) == "6", "the beacon's state");
            Assert.Equal("d2", Preferences.Get(DeviceIdKey, null));
            _app.WaitUntil(() => state.SwitchToNextDevice.CanExecute(null), "the next-device button");
            // The object has two devices, so after moving from d1 to d2 the next tap wraps round
            // to d1.
            _app.Tap(state.SwitchToNextDevice);
            _app.WaitUntil(() => Satellites(state) == "9", "the car's state");
            Assert.Equal("d1", Preferences.Get(DeviceIdKey, null));
            Assert.Equal("Лада Веста", state.VehicleName);
        }

        [Fact]
        public void AddingACarAsksForTheTextedCodeThenTheCarIsActive()
        {
            _app.SignIn();
            var form = OpenNewObjectForm("Car");
            Assert.Equal("Новый автомобиль", form.Title);
            _app.Do(() =>
            {
                // A name of a single space counts as empty and is refused with a toast.
                form.Name = " ";
                form.Login = "car2";
                form.Password = "5555";
            });
            // The phone is typed into the named entry rather than set on the view model. The
            // server stores it without the "+".
            _app.Type("PhoneNumberEntry", "+79995556677");

            _app.Tap(form.OkCommand);
            Assert.Equal("Название объекта не может быть пустым", _app.Toasts.Last());
            _app.Do(() => form.Name = "Рабочая");
            _app.Tap(form.OkCommand);
            // A valid form first makes the SMS code field appear, and the next OK without a code
            // is refused.
            Assert.True(form.IsCodeRequired);
            _app.Tap(form.OkCommand);
            Assert.Equal("Введите код из смс", _app.Toasts.Last());
            // The code is read from the server's record of the last SMS sent for the seed login.
            _app.Do(() => form.SMSCode = _app.Server.State().LastSmsCode[AppFixture.SeedLogin]);
            _app.Tap(form.OkCommand);

            // The new object's first device becomes active, and the app lands on the State view.
            var car = _app.Server.State().Data["objects"].AsArray().Single(o => (string)o["name"] == "Рабочая");
            Assert.Equal("79995556677", (string)car["devices"][0]["phoneNumbers"][0]["number"]);
            Assert.Equal((string)car["devices"][0]["id"], Preferences.Get(DeviceIdKey, null));
            Assert.IsType<StateView>(_app.Page);
            Assert.Equal("Рабочая", _app.ViewModel<StatePageViewModel>().VehicleName);
            Assert.Equal("79995556677", ActiveDevice.PhoneNumber);
        }

        [Fact]
        public void AddingAMotorbikeAsksForTheProviderThenTheCaptcha()
        {
            _app.SignIn();
            var form = OpenNewObjectForm("Moto");
            Assert.Equal("Новый мотоцикл", form.Title);
            _app.Do(() =>
            {
                form.Name = "Ямаха";
                form.Login = "pandora1";
                form.Password = "3333";
            });

            _app.Tap(form.OkCommand);
            // OK on a valid motorbike form opens a selection page listing the two providers.
            var choice = _app.ViewModel<SelectionPageViewModel>();
            Assert.Equal(new[] { "Pandora", "Starline" }, choice.Items.Select(i => i.Name));
            _app.Tap(choice.ItemSelectedCommand, choice.Items[1]);
            // Console output is captured while Continue runs and is restored in finally, even if
            // the tap throws. The captcha code is read from the captured text.
            var printed = new StringWriter();
            var console = Console.Out;
            Console.SetOut(printed);
            try
            {
                _app.Tap(choice.ContinueCommand);
            }
            finally
            {
                Console.SetOut(console);
            }

            Assert.True(form.IsCapchaRequired);
            // The captcha is entered on the same form, and no user-action page is pushed.
            Assert.DoesNotContain(_app.Stack, p => p is HandleUserActionPage);
            // Group 1 takes the digits after "[CAPTCHA] ", a word and ": ". If nothing matches,
            // the code is empty.
            _app.Do(() => form.CapchaCode = Regex.Match(printed.ToString(), @"\[CAPTCHA\] \w+: (\d+)").Groups[1].Value);
            _app.Tap(form.OkCommand);

            var moto = _app.Server.State().Data["objects"].AsArray().Single(o => (string)o["name"] == "Ямаха");
            Assert.Equal("Starline", (string)moto["devices"][0]["provider"]);
            Assert.Equal((string)moto["devices"][0]["id"], Preferences.Get(DeviceIdKey, null));
            Assert.IsType<StateView>(_app.Page);
            // With the chosen provider active, the app's provider flags switch and the device has
            // no phone number.
            Assert.True(App.IsProviderStarline);
            Assert.False(App.IsProviderMagicSystems);
            Assert.Null(ActiveDevice.PhoneNumber);
        }

        [Fact]
        public void AddingABeaconToAnObjectSendsTheChosenDevicesId()
        {
            _app.SignIn();
            // The answer "Да" is queued for the form's dialog. It makes the beacon belong to an
            // existing object, as IsBeaconOfObservableObject then shows.
            _app.Answer("Да");
            var form = OpenNewObjectForm("Beacon");
            Assert.True(form.IsBeaconOfObservableObject);
            _app.Do(() =>
            {
                form.Login = "trackers";
                form.Password = "7777";
            });
            // OK is refused while no object is chosen.
            _app.Tap(form.OkCommand);
            Assert.Equal("Введите название объекта", _app.Toasts.Last());

            _app.Do(() => form.ObservableObjectSelectedItem = form.ObservableObjectItemsList.Single(o => o.Value == "Лада Веста"));
            _app.Tap(form.OkCommand);
            var choice = _app.ViewModel<SelectionPageViewModel>();
            // The trackers listed for the login are offered, and Continue with none picked is
            // refused with a toast.
            Assert.Equal(new[] { "Трекер 1", "Трекер 2" }, choice.Items.Select(i => i.Name));
            _app.Tap(choice.ContinueCommand);
            Assert.Equal("Выберите значение", _app.Toasts.Last());
            _app.Tap(choice.ItemSelectedCommand, choice.Items[1]);
            _app.Tap(choice.ContinueCommand);

            // The beacon is appended as the last device of the first object.
            var beacon = _app.Server.State().Data["objects"][0]["devices"].AsArray().Last();
            Assert.Equal(("Трекер 2", "EXT-2"), ((string)beacon["name"], (string)beacon["serialNumber"]));
            Assert.Equal((string)beacon["id"], Preferences.Get(DeviceIdKey, null));
            Assert.IsType<StateView>(_app.Page);
        }

        [Fact]
        public void RenamingTheActiveObjectRefusesAnEmptyNameThenRenamesItEverywhere()
        {
            _app.SignIn();
            var list = OpenCars();
            _app.Tap(list.EditObjectCommand, Object(list, "o1"));
            var rename = _app.ViewModel<ChangeObjectNamePageViewModel>();
            Assert.Equal("Лада Веста", rename.ObjectName);

            // An empty name keeps the same rename page open, shown by Assert.Same on its view
            // model.
            _app.Do(() => rename.ObjectName = "");
            _app.Tap(rename.OkCommand);
            Assert.Equal("Введите название объекта", _app.Toasts.Last());
            Assert.Same(rename, _app.ViewModel<ChangeObjectNamePageViewModel>());
            _app.Do(() => rename.ObjectName = "Веста");
            _app.Tap(rename.OkCommand);

            // Because o1 is the active object, the new name reaches the server, the list row and
            // the menu header.
            Assert.Equal("Веста", (string)_app.Server.State().Data["objects"][0]["name"]);
            Assert.Equal("Веста", Object(list, "o1").Name);
            Assert.Equal("Веста", Menu().VehicleName);
            // Reopening the rename page shows the new name.
            _app.Tap(list.EditObjectCommand, Object(list, "o1"));
            Assert.Equal("Веста", _app.ViewModel<ChangeObjectNamePageViewModel>().ObjectName);
        }

        [Fact]
        public void DeletingADeviceThenAnObjectRemovesThemFromTheServerAndTheList()
        {
            _app.SignIn();
            var list = OpenCars();

            // An "OK" is queued before each delete to confirm it.
            _app.Answer("OK");
            _app.Tap(list.DeleteObjectCommand, Device(list, "d2"));
            _app.Answer("OK");
            _app.Tap(list.DeleteObjectCommand, Object(list, "o2"));

            // Only objects of user u1 are kept, since the server state also holds objects of other
            // users.
            var objects = _app.Server.State().Data["objects"].AsArray().Where(o => (string)o["_userId"] == "u1").ToList();
            Assert.Equal("o1", (string)Assert.Single(objects)["id"]);
            Assert.Equal("d1", (string)Assert.Single(objects[0]["devices"].AsArray())["id"]);
            Assert.Equal(new[] { "Лада Веста", "Сигнализация" }, list.ObjectOrDevices.Select(r => r.Name));
            // Deleting other rows leaves d1 active.
            Assert.Equal("d1", Preferences.Get(DeviceIdKey, null));
        }

        [Fact]
        public void DeletingTheLastDeviceOfAnObjectDeletesTheObjectToo()
        {
            _app.SignIn();
            var list = OpenCars();

            _app.Answer("OK");
            // d3 is o2's only device, so deleting it removes o2 as well.
            _app.Tap(list.DeleteObjectCommand, Device(list, "d3"));

            Assert.DoesNotContain(_app.Server.State().Data["objects"].AsArray(), o => (string)o["id"] == "o2");
            Assert.DoesNotContain(list.ObjectOrDevices, r => r.ObjectId == "o2");
        }

        [Fact]
        public void TheActiveDeviceAndItsObjectCannotBeDeletedAndACancelledDeleteKeepsTheDevice()
        {
            _app.SignIn();
            var list = OpenCars();

            // No answers are queued here. The first two taps are refused for the active object and
            // device, and the delete of d2 ends cancelled, as the alert log shows.
            _app.Tap(list.DeleteObjectCommand, Object(list, "o1"));
            _app.Tap(list.DeleteObjectCommand, Device(list, "d1"));
            _app.Tap(list.DeleteObjectCommand, Device(list, "d2"));

            Assert.Equal(new[]
            {
                "[alert] Ошибка: Нельзя удалить объект, который сейчас выбран [OK] -> OK",
                "[alert] Ошибка: Нельзя удалить устройство, которое сейчас выбрано [OK] -> OK",
                "[alert] Удаление устройства: Удалить Маяк? [OK|Отмена] -> Отмена"
            }, _app.Lines.Where(l => l.StartsWith("[alert] ")).TakeLast(3));
            // u1 still has three devices: d1, d2 and d3.
            Assert.Equal(3, _app.Server.State().Data["objects"].AsArray().Where(o => (string)o["_userId"] == "u1").Sum(o => o["devices"].AsArray().Count));
            Assert.Equal(5, list.ObjectOrDevices.Count);
        }

        [Fact]
        public void WithNoDeviceTheAppAsksForOneAndClosingOffersLogout()
        {
            _app.Start();
            // Starts without signing in and clears every object on the server, so the login finds
            // no device.
            _app.Server.State().Data["objects"].AsArray().Clear();
            _app.Login();
            // Read from the stack: a hint the run before left on its way may land on top.
            _app.WaitUntil(() => _app.Stack.Any(p => p is ObservableObjectTypeSelectPage), "the type selection");
            // The view model is taken from the page on the stack, not from _app.Page.
            var types = (ObservableObjectTypeSelectPageViewModel)_app.Stack.OfType<ObservableObjectTypeSelectPage>().Single().BindingContext;

            // The first close is answered "Отмена" and the type selection stays.
            _app.Answer("Отмена");
            _app.Tap(types.CloseCommand);
            Assert.Contains(_app.Stack, p => p is ObservableObjectTypeSelectPage);
            // The second close is answered "Выход", which leads to the login page.
            _app.Answer("Выход");
            _app.Tap(types.CloseCommand);

            _app.WaitUntil(() => _app.Stack.Any(p => p is LoginPage), "the login page");
            Assert.DoesNotContain(_app.Stack, p => p is ObservableObjectTypeSelectPage);
            // Each close raised the same no-device alert, so it appears twice.
            Assert.Equal(2, _app.Lines.Count(l => l.StartsWith("[alert] Внимание: Не выбрано ни одного устройства.")));
        }

        // The active-device synchronisation the jobs rest on, through the started app's IActiveDevice.

        [Fact]
        public void PreferCacheKeepsTheCachedListWhileUpdateFetchesAndRewritesIt()
        {
            _app.SignIn();
            // o1 is renamed on the server only, so the app's cache still holds the old name.
            _app.Server.State().Data["objects"][0]["name"] = "Веста с другого телефона";

            // PreferCache serves the cached list, so the rename is not seen yet.
            Sync(ActiveDeviceSynchronizeType.PreferCache).GetAwaiter().GetResult();
            Assert.Equal("Лада Веста", ActiveDevice.ObjectName);

            // Update fetches from the server and also rewrites the cached list, as the cached
            // lookup then shows.
            Sync(ActiveDeviceSynchronizeType.Update).GetAwaiter().GetResult();
            Assert.Equal("Веста с другого телефона", ActiveDevice.ObjectName);
            var cached = IoC.Container.Resolve<IObservableObjectProvider>().GetObservableObjectsCached();
            Assert.Equal("Веста с другого телефона", cached.Single(o => o.Id == "o1").Name);
        }

        [Fact]
        public void AnActiveDeviceGoneFromTheServerFallsBackToTheFirstObjectWithDevices()
        {
            _app.SignIn();
            // d1 is removed from o1, and an object with no devices is put first. Update must drop
            // the missing d1 and pass over the empty object.
            var objects = _app.Server.State().Data["objects"].AsArray();
            objects[0]["devices"].AsArray().RemoveAt(0);
            objects.Insert(0, new JsonObject
            {
                ["id"] = "o0", ["name"] = "Пустой", ["created"] = "2025-05-01T09:00:00", ["devices"] = new JsonArray(),
                ["_userId"] = "u1"
            });

            Sync(ActiveDeviceSynchronizeType.Update).GetAwaiter().GetResult();

            // The fallback lands on d2, the first device of the first object that has any. With d1
            // gone, o1 has no next device.
            Assert.Equal("d2", ActiveDevice.DeviceId);
            Assert.Equal("Лада Веста", ActiveDevice.ObjectName);
            Assert.False(ActiveDevice.HasNextDevice);
        }

        [Fact]
        public void OfflineTheCachedListServesAndWithoutItTheSyncThrows()
        {
            _app.SignIn();
            try
            {
                // The network flag is restored in finally, so later tests run online even if an
                // assert fails.
                StandIn.NetworkAccess = NetworkAccess.None;
                Sync(ActiveDeviceSynchronizeType.Update).GetAwaiter().GetResult();
                Assert.Equal("d1", ActiveDevice.DeviceId);

                // With the cache emptied and no network, even PreferCache has nothing to serve and
                // throws.
                Barrel.Current.EmptyAll();
                Assert.ThrowsAny<NoInternetConnectionException>(() =>
                    Sync(ActiveDeviceSynchronizeType.PreferCache).GetAwaiter().GetResult());
            }
            finally
            {
                StandIn.NetworkAccess = NetworkAccess.Internet;
            }
        }

        /// <summary>Menu "Cars".</summary>
        private ObservableObjectsPageViewModel OpenCars()
        {
            var menu = Menu();
            // The Cars menu item is matched by its id "CarsId".
            _app.Tap(menu.SelectItemCommand, menu.Items.Single(i => i.Id == "CarsId"));
            _app.WaitUntil(() => _app.Page is ObservableObjectsPage, "the objects list");
            return _app.ViewModel<ObservableObjectsPageViewModel>();
        }

        /// <summary>Cars, the round "+", then the type in the fan.</summary>
        private ObservableObjectNewPageViewModel OpenNewObjectForm(string type)
        {
            var list = OpenCars();
            _app.Tap(list.RouteToObjectTypeSelectCommand);
            // The type is passed as the command parameter, e.g. "Car", "Moto" or "Beacon".
            _app.Tap(_app.ViewModel<ObservableObjectTypeSelectPageViewModel>().RouteToObjectNewCommand, type);
            return _app.ViewModel<ObservableObjectNewPageViewModel>();
        }

        private static string Satellites(StatePageViewModel state)
        {
            // The key is matched as "satelites". Returns null while the state or its parameters
            // are not loaded, and SingleOrDefault throws if the key repeats.
            return state.DeviceState?.ParameterStates?.SingleOrDefault(p => p.Key == "satelites")?.Value;
        }

        /// <summary>
        /// Resolved from the container on every read.
        /// </summary>
        private static IActiveDevice ActiveDevice => IoC.Container.Resolve<IActiveDevice>();

        /// <summary>Runs the synchronisation on the main thread, as the app does, and waits for its end.</summary>
        private Task Sync(ActiveDeviceSynchronizeType type)
        {
            // The task is started inside _app.Do and polled with WaitUntil. Callers then block on
            // the completed task only to get its result, which rethrows any exception.
            Task sync = null;
            _app.Do(() => sync = ActiveDevice.SynchronizeActiveDeviceAsync(type, CancellationToken.None));
            _app.WaitUntil(() => sync.IsCompleted, "the synchronisation");
            return sync;
        }

        private static MainMenuViewModel Menu()
        {
            // The menu view model is the binding context of the main FlyoutPage's flyout.
            return (MainMenuViewModel)((FlyoutPage)Application.Current.MainPage).Flyout.BindingContext;
        }

        private static ObjectOrDeviceViewModel Object(ObservableObjectsPageViewModel list, string id)
        {
            // Object and device rows share the list, so rows are matched by kind as well as id.
            // Single throws when none or several match.
            return list.ObjectOrDevices.Single(r => r.IsObject && r.ObjectId == id);
        }

        private static ObjectOrDeviceViewModel Device(ObservableObjectsPageViewModel list, string id)
        {
            // Matches only device rows, so an object row with the same id never matches.
            return list.ObjectOrDevices.Single(r => r.IsDevice && r.DeviceId == id);
        }
    }
}
