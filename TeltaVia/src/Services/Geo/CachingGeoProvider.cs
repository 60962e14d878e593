/*
 * Serves the app's geo data by calling API method objects and mapping their responses into app
 * models, with a barrel cache for tracks and geocoded addresses. Track lists are keyed by active
 * device id and day; a network fetch stores the raw response, and a cached read skips the network
 * entirely. Each mapped track is then given start and finish addresses and local clock times
 * through GetPositionAddressCached, which caches addresses by coordinates and falls back to a
 * coordinate string when platform geocoding yields nothing. Device position and geozone list,
 * create, update and delete calls go to the API without caching.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using MonkeyCache;
using Newtonsoft.Json;
using TeltaVia.Api.Extensions;
using TeltaVia.Api.Methods;
using TeltaVia.Exceptions;
using TeltaVia.Extensions;
using TeltaVia.Models.Geo;
using TeltaVia.Services.Device;
using TeltaVia.Services.Logging;
using TeltaVia.Services.User;
using Xamarin.Essentials;
using Api = TeltaVia.Api.Shared;

namespace TeltaVia.Services.Geo
{
    public class CachingGeoProvider : ICachingGeoProvider
    {
        private readonly IBarrel _cache;

        private readonly GetUserDevicePositionMethod _getUserDevicePositionMethod;
        private readonly GetTracksMethod _getTracksMethod;
        private readonly GetGeozonesMethod _getGeozonesMethod;
        private readonly UpdateGeozoneMethod _updateGeozoneMethod;
        private readonly CreateGeozoneMethod _createGeozoneMethod;
        private readonly DeleteGeozoneMethod _deleteGeozoneMethod;

        /// <summary>
        /// Read at each call for track keys, track requests and geozone listing, so switching the
        /// active device changes which cache entries and data are used.
        /// </summary>
        private readonly IActiveDevice _activeDevice;
        /// <summary>
        /// Supplies the user id for position requests and the hour offset added to track times.
        /// </summary>
        private readonly ICurrentUser _currentUser;
        private readonly ILog _log;

        public CachingGeoProvider(IBarrel cache,
            GetUserDevicePositionMethod getUserDevicePositionMethod,
            GetTracksMethod getTracksMethod,
            GetGeozonesMethod getGeozonesMethod,
            UpdateGeozoneMethod updateGeozoneMethod,
            CreateGeozoneMethod createGeozoneMethod,
            DeleteGeozoneMethod deleteGeozoneMethod,
            IActiveDevice activeDevice,
            ICurrentUser currentUser,
            ILog log)
        {
            _cache = cache;
            _getUserDevicePositionMethod = getUserDevicePositionMethod;
            _getTracksMethod = getTracksMethod;
            _getGeozonesMethod = getGeozonesMethod;
            _updateGeozoneMethod = updateGeozoneMethod;
            _createGeozoneMethod = createGeozoneMethod;
            _deleteGeozoneMethod = deleteGeozoneMethod;

            _activeDevice = activeDevice;
            _currentUser = currentUser;
            _log = log;
        }

        /// <summary>
        /// Called inside GetTracks' try block, so the NoSelectedVehicleException for a null or
        /// empty device id reaches callers wrapped in InvalidOperationException.
        /// </summary>
        private string GetTracksKey(DateTime date)
        {
            if (string.IsNullOrEmpty(_activeDevice.DeviceId))
            {
                throw new NoSelectedVehicleException();
            }

            return _activeDevice.DeviceId + "_" + GetJapanDate(date);
        }

        /// <summary>
        /// Joins year, month and day with no separators, padding month and day to two digits, so
        /// month 3 day 5 gives the four-digit year followed by "0305"; the time of day is ignored.
        /// </summary>
        private string GetJapanDate(DateTime date)
        {
            return string.Format("{0}{1}{2}", date.Year, date.Month.ToString().PadLeft(2, '0'), date.Day.ToString().PadLeft(2, '0'));
        }

        /// <summary>
        /// Both values are formatted with the current culture, e.g. 56.5 and 60.35 give
        /// "56.5_60.35" where the decimal separator is a point; only exactly equal coordinates
        /// share an address entry.
        /// </summary>
        private string GetPositionKey(double latitude, double longitude)
        {
            return string.Format("{0}_{1}", latitude, longitude);
        }

        public async Task<DevicePosition> GetDevicePosition(string deviceId, CancellationToken ct)
        {
            // Both checks run before the try block, so their ArgumentExceptions reach the caller
            // unwrapped.
            if (deviceId == null)
            {
                throw new ArgumentException("Передан пустой идентификатор устройства при запросе геопозиции");
            }
            if (_currentUser.UserId == null)
            {
                throw new ArgumentException("Передан пустой идентификатор пользователя при запросе геопозиции");
            }

            var request = new GetUserDevicePositionMethod.Request { DeviceId = deviceId, UserId = _currentUser.UserId };
            try
            {
                var devicePositionResponse = await _getUserDevicePositionMethod.ExecuteAsync(request, ct);

                // Only a response with exactly one position is mapped; null, empty or multiple
                // results give null.
                if (devicePositionResponse == null || devicePositionResponse.Count != 1)
                {
                    return null;
                }

                var devicePosition = MapDevicePosition(devicePositionResponse[0]);

                return devicePosition;
            }
            catch (NoInternetConnectionException)
            {
                // Rethrown as is so callers can tell a missing connection apart from other
                // failures, which are wrapped below, including any thrown while mapping.
                throw;
            }
            catch (Exception e)
            {
                throw new InvalidOperationException("Ошибка при получении геопозиции устройства", e);
            }
        }

        public async Task<DevicePosition> GetCurrentDevicePosition(CancellationToken ct)
        {
            // A null active device id ends in the ArgumentException check of GetDevicePosition.
            return await GetDevicePosition(_activeDevice.DeviceId, ct);
        }

        public async Task<Track[]> GetTracksCached(DateTime date, CancellationToken ct, bool getFromCache)
        {
            // With getFromCache true only the cache is read and the API is never called.
            return await GetTracks(date, ct, getFromCache);
        }

        private async Task<Track[]> GetTracks(DateTime date, CancellationToken ct, bool getFromCache)
        {
            // Drops the time of day; the request covers the day from its start through 23:59:59,
            // one second before the next day begins, as Unix timestamps.
            var startOfDay = new DateTime(date.Year, date.Month, date.Day);
            var fromTimestamp = startOfDay.ToUnixTimestamp();
            var toTimestamp = startOfDay.AddDays(1).AddSeconds(-1).ToUnixTimestamp();


            Track[] tracksMapped = null;

            try
            {
                var key = GetTracksKey(date);

                if (getFromCache)
                {
                    // A cached read ignores expiry and never falls back to the network; a null
                    // cached value returns null at once.
                    var tracksResponseCached = _cache.Get<GetTracksMethod.Response>(key);
                    var tracks = tracksResponseCached?.Select(MapTrack).ToArray();
                    if (tracks == null)
                    {
                        return null;
                    }
                    return await PrepareTrackData(tracks);
                }

                var request = new GetTracksMethod.Request
                {
                    DeviceId = _activeDevice.DeviceId,
                    From = fromTimestamp,
                    To = toTimestamp
                };
                var tracksResponse = await _getTracksMethod.ExecuteAsync(request, ct);

                // Stores the raw API response, not the mapped tracks, so each later cached read
                // maps it afresh through MapTrack before addresses are filled in.
                _cache.Add(key, tracksResponse);

                tracksMapped = tracksResponse.Select(MapTrack).ToArray();
            }
            catch (KeyNotFoundException)
            {
            }
            catch (NoInternetConnectionException)
            {
            }
            catch (Exception e)
            {
                // Any other failure, including NoSelectedVehicleException from the key, is wrapped
                // with the original kept as the inner exception.
                throw new InvalidOperationException("Ошибка при получении треков устройства", e);
            }

            // Null here means the key was missing or there was no connection, since those two
            // exceptions are swallowed above; callers then get null rather than an error.
            if (tracksMapped == null)
            {
                return null;
            }

            return await PrepareTrackData(tracksMapped);
        }

        private async Task<Track[]> PrepareTrackData(Track[] tracks)
        {
            // Tracks are handled one at a time with two awaited address lookups each, so n tracks
            // with uncached points cause up to 2n geocoding calls in sequence.
            foreach (var track in tracks)
            {
                // Mutates the given track objects in place; the same array is returned.
                track.StartAddress = await GetPositionAddressCached(track.StartLatitude, track.StartLongitude, true);
                track.FinishAddress = await GetPositionAddressCached(track.FinishLatitude, track.FinishLongitude, true);

                // Converts the Unix timestamp, adds the user's hour offset and keeps only the
                // clock time, e.g. an offset of 5 turns 10:00:00 into 15:00:00.
                track.StartTime = track.StartTimestamp.FromUnixTimestamp().AddHours(_currentUser.HoursOffset).ToString("HH:mm:ss");
                track.FinishTime = track.FinishTimestamp.FromUnixTimestamp().AddHours(_currentUser.HoursOffset).ToString("HH:mm:ss");
            }

            return tracks;
        }

        public async Task<string> GetPositionAddressCached(double latitude, double longitude, bool isShortForm = true)
        {
            var cache = _cache;
            var key = GetPositionKey(latitude, longitude);
            string positionAddress;

            // An expired entry counts as a miss and the point is geocoded again.
            if (cache.Exists(key) && !cache.IsExpired(key))
            {
                positionAddress = cache.Get<string>(key);
                _log.Debug(this, $"address from cache: {positionAddress}");
            }
            else
            {
                //если адреса нет в кеше добавляем его в кеш
                positionAddress = await GetPositionAddress(latitude, longitude);
                // Only real addresses are cached; the coordinate fallback below is not stored, so
                // the next request for the same point tries geocoding again.
                if (positionAddress != null)
                {
                    _log.Debug(this, $"address from Geocoding: {positionAddress}");
                    cache.Add(key, positionAddress);
                }
                else
                {
                    _log.Debug(this, $"put latitude, longitude instead address");
                    //если адреса в API не нашлось, то ставим координаты
                    positionAddress = $"[{latitude}, {longitude}]";
                }
            }

            return positionAddress;
        }

        private async Task<string> GetPositionAddress(double latitude, double longitude)
        {
            var placemark = await GetPositionPlacemark(latitude, longitude);
            if (placemark == null) return null;

            // With no street name the result is feature name and locality, otherwise street and
            // sub-thoroughfare; a null part becomes empty, e.g. street "Main" with no
            // sub-thoroughfare gives "Main, ".
            return string.IsNullOrWhiteSpace(placemark.Thoroughfare)
                ? placemark.FeatureName + ", " + placemark.Locality
                : placemark.Thoroughfare + ", " + placemark.SubThoroughfare;
        }

        private async Task<Placemark> GetPositionPlacemark(double latitude, double longitude)
        {
            _log.Debug(this, "");
            try
            {
                // Waits 50 ms before every geocoding request; ConfigureAwait(false) lets the rest
                // continue off the caller's context.
                await Task.Delay(50).ConfigureAwait(false);

                var placemarks = await Geocoding.GetPlacemarksAsync(latitude, longitude).ConfigureAwait(false);
                // Only the first placemark is used; a null list and an empty one both give null.
                var placemark = placemarks?.FirstOrDefault();
                if (placemark == null)
                {
                    _log.Debug(this, "placemark is null");
                    return null;
                }

                // Builds a dump of the placemark fields that is used only for the debug log.
                var output = "AdminArea:       " + placemark.AdminArea + "\n"
                            + "CountryCode:     " + placemark.CountryCode + "\n"
                            + "CountryName:     " + placemark.CountryName + "\n"
                            + "FeatureName:     " + placemark.FeatureName + "\n"
                            + "Locality:        " + placemark.Locality + "\n"
                            + "PostalCode:      " + placemark.PostalCode + "\n"
                            + "SubAdminArea:    " + placemark.SubAdminArea + "\n"
                            + "SubLocality:     " + placemark.SubLocality + "\n"
                            + "SubThoroughfare: " + placemark.SubThoroughfare + "\n"
                            + "Thoroughfare:    " + placemark.Thoroughfare + "\n";

                _log.Debug(this, output);

                return placemark;
            }
            catch (FeatureNotSupportedException e)
            {
                _log.Error(this, e);
                // Handle not supported on device exception
                return null;
            }
            catch (Exception e)
            {
                // Every geocoding failure is logged and turned into null, so
                // GetPositionAddressCached falls back to coordinates instead of throwing.
                _log.Error(this, e);
                // Handle exception that may have occurred in geocoding
                return null;
            }
        }

        public async Task<Geozone[]> GetGeozones(CancellationToken ct)
        {
            var request = new GetGeozonesMethod.Request { ProviderAccountId = _activeDevice.ProviderAccountId };
            var geozonesResponse = await _getGeozonesMethod.ExecuteAsync(request, ct);

            // A null response gives null rather than an empty array; exceptions from the API call
            // are not caught here.
            return geozonesResponse?.Select(MapGeozone).ToArray();
        }

        public async Task UpdateGeozone(Geozone geozone, CancellationToken ct)
        {

            // Sends the whole state of the geozone, identified by Id and provider account, with
            // its points converted to API coordinates in their original order.
            await _updateGeozoneMethod.ExecuteAsync(new UpdateGeozoneMethod.Request
            {
                ProviderAccountId = geozone.ProviderAccountId,
                Id = geozone.Id,
                Name = geozone.Name,
                IsActive = geozone.IsActive,
                IsSms = geozone.IsSms,
                Points = geozone.Points.Select(x => new Api.CoordinatePoint
                {
                    Latitude = x.Latitude,
                    Longitude = x.Longitude
                }).ToArray()
            }, ct);
        }

        public async Task CreateGeozone(Geozone geozone, CancellationToken ct)
        {
            // Same mapping as UpdateGeozone but without an Id.
            await _createGeozoneMethod.ExecuteAsync(new CreateGeozoneMethod.Request
            {
                Name = geozone.Name,
                ProviderAccountId = geozone.ProviderAccountId,
                IsActive = geozone.IsActive,
                IsSms = geozone.IsSms,
                Points = geozone.Points.Select(x => new Api.CoordinatePoint
                {
                    Latitude = x.Latitude,
                    Longitude = x.Longitude
                }).ToArray()
            }, ct);
        }

        public async Task DeleteGeozone(string geozoneId, string providerAccountId, CancellationToken ct)
        {
            await _deleteGeozoneMethod.ExecuteAsync(new DeleteGeozoneMethod.Request { Id = geozoneId, ProviderAccountId = providerAccountId }, ct);
        }

        private Geozone MapGeozone(Api.Geozone geozone)
        {
            // Copies points into app coordinates in order; id, name, account and flags go to the
            // Geozone constructor.
            var points = geozone.Points.Select(point => new Coordinate
            {
                Latitude = point.Latitude,
                Longitude = point.Longitude
            }).ToArray();

            return new Geozone(geozone.Id, geozone.Name, geozone.ProviderAccountId, points, geozone.IsActive, geozone.IsSms);
        }

        private DevicePosition MapDevicePosition(Api.DevicePosition devicePosition)
        {
            var devicePositionMapped = new DevicePosition
            {
                DeviceId = devicePosition.DeviceId,
                GpsState = devicePosition.GpsState,
                CoordinateType = devicePosition.CoordinateType,
                Latitude = devicePosition.Latitude,
                Longitude = devicePosition.Longitude,
                Precision = devicePosition.Precision
            };

            return devicePositionMapped;
        }

        private Track MapTrack(Api.Track track)
        {
            var trackMapped = new Track();
            // Items are mapped one by one through MapTrackItem; the address and time-string fields
            // stay unset until PrepareTrackData fills them.
            trackMapped.Items = track.Items.Select(MapTrackItem).ToArray();
            trackMapped.StartTimestamp = track.StartTimestamp;
            trackMapped.FinishTimestamp = track.FinishTimestamp;
            trackMapped.StartLongitude = track.StartLongitude;
            trackMapped.StartLatitude = track.StartLatitude;
            trackMapped.FinishLongitude = track.FinishLongitude;
            trackMapped.FinishLatitude = track.FinishLatitude;
            trackMapped.Distance = track.Distance;
            trackMapped.Speed = track.Speed;
            return trackMapped;
        }

        private TrackItem MapTrackItem(Api.TrackItem trackItem)
        {
            var trackItemMapped = new TrackItem();
            trackItemMapped.Timestamp = trackItem.Timestamp;
            trackItemMapped.Speed = trackItem.Speed;
            trackItemMapped.CoordinateType = trackItem.CoordinateType;
            trackItemMapped.Latitude = trackItem.Latitude;
            trackItemMapped.Longitude = trackItem.Longitude;
            return trackItemMapped;
        }
        
    }
}
