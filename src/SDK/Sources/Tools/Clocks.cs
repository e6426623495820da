/*
 * Time helpers: a Unix clock, a play-time counter, and formatters that turn seconds into localized
 * text or digits. UnixTime reads the device clock only when realtimeSinceStartup is lower than at
 * the previous read, and this includes the first read, since lastRealtime starts at
 * float.MaxValue; between such reads, the time advances with the engine's real time.
 */
using System;
using UnityEngine;

namespace Mimenia.SDK.Tools {
	public static class Clocks {
		private static long startTime;
		private static float lastRealtime = float.MaxValue;
		private static long totalTimeSaved;
		private static float totalTimeSince;

		// the device clock when the engine started, advanced by the engine's real time since then
		public static long UnixTime {
			get {
				float _realtime = Time.realtimeSinceStartup;
				if (_realtime < lastRealtime) startTime = DateTimeOffset.UtcNow.ToUnixTimeSeconds() - (long)_realtime;
				lastRealtime = _realtime;
				return startTime + (long)_realtime;
			}
		}

		public static long time {
			get { return UnixTime; }
		}

		public static long totalTimeInGame {
			// The setter stores a base and the real time of setting it: after setting 100 at
			// realtime 20, a read at realtime 50 gives 130.
			get { return totalTimeSaved + (long)(Time.realtimeSinceStartup - totalTimeSince); }
			set {
				totalTimeSaved = value;
				totalTimeSince = Time.realtimeSinceStartup;
			}
		}

		public static string SecToTime(int _seconds) {
			return SecToTime((long)_seconds);
		}

		public static string SecToTime(float _seconds) {
			// Fractions round up, so 0.2 seconds shows as 1 second.
			return SecToTime((long)Math.Ceiling(_seconds));
		}

		public static string SecToTime(long _seconds) {
			_seconds = Math.Max(0, _seconds);
			// Shows the first non-zero unit and the one after it: 90061 gives parts 1, 1, 1, 1 and
			// prints 1 day and 1 hour.
			long[] _parts = { _seconds / 86400, _seconds / 3600 % 24, _seconds / 60 % 60, _seconds % 60 };
			string[] _letters = { "time_d", "time_h", "time_m", "time_s" };
			int _first = 0;
			while (_first < 3 && _parts[_first] == 0) _first++;
			// When days, hours and minutes are all zero, only seconds print, so 45 gives 45 plus
			// the time_s text; negative input is clamped to 0 first.
			string _text = _parts[_first] + Language.Get(_letters[_first]);
			return _first < 3 ? _text + " " + _parts[_first + 1] + Language.Get(_letters[_first + 1]) : _text;
		}

		public static string SecToTimeWithoutLetters(long _seconds) {
			_seconds = Math.Max(0, _seconds);
			// Hours do not wrap at 24: 90061 gives "25:01:01".
			return string.Format("{0:00}:{1:00}:{2:00}", _seconds / 3600, _seconds / 60 % 60, _seconds % 60);
		}

		// hh:mm:ss as six single digits
		public static int[] SecToArray(int _seconds) {
			// Capped at 99:59:59, so the hours always fit two digits.
			_seconds = Math.Max(0, Math.Min(_seconds, 99 * 3600 + 59 * 60 + 59));
			int _hours = _seconds / 3600, _minutes = _seconds / 60 % 60, _secs = _seconds % 60;
			return new[] { _hours / 10, _hours % 10, _minutes / 10, _minutes % 10, _secs / 10, _secs % 10 };
		}

		// the first of the given hours still to come today, else the earliest (tomorrow)
		public static int GetClosestHour(int[] _hours) {
			// Uses local time; an hour equal to the current hour does not count as still to come,
			// and an empty array returns -1.
			int _now = DateTime.Now.Hour;
			int _next = -1;
			int _earliest = -1;
			foreach (int _hour in _hours) {
				if (_hour > _now && (_next < 0 || _hour < _next)) _next = _hour;
				if (_earliest < 0 || _hour < _earliest) _earliest = _hour;
			}
			return _next >= 0 ? _next : _earliest;
		}
	}
}
