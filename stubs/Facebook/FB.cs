// Stands in for the Facebook SDK for Unity (Facebook.Unity), which can't be had here: init, the
// sign-in and the Graph query /me. The signed-in profile is the one named by the setting
// FACEBOOK_USER; with none set, the sign-in answers as cancelled. Not Facebook's code.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Facebook.Unity {

	public delegate void InitDelegate();
	public delegate void HideUnityDelegate(bool isUnityShown);
	public delegate void FacebookDelegate<T>(T result) where T : IResult;

	public enum HttpMethod {
		GET
	}

	public interface IResult {
		string Error { get; }
		bool Cancelled { get; }
		string RawResult { get; }
		IDictionary<string, object> ResultDictionary { get; }
	}

	public interface ILoginResult : IResult {
	}

	public interface IGraphResult : IResult {
	}

	internal class Result : ILoginResult, IGraphResult {
		public string Error { get; set; }
		public bool Cancelled { get; set; }
		public IDictionary<string, object> ResultDictionary { get; set; }

		//! @brief The answer as JSON
		public string RawResult {
			get {
				if (ResultDictionary == null) {
					return null;
				}
				return "{" + string.Join(",", ResultDictionary.Select(p => "\"" + p.Key + "\":\"" + p.Value.ToString().Replace("\\", "\\\\").Replace("\"", "\\\"") + "\"")) + "}";
			}
		}
	}

	public static class FB {
		private static HideUnityDelegate onHideUnity;
		private static string user;
		private static int appActivations;

		public static bool IsInitialized { get; private set; }

		public static bool IsLoggedIn {
			get { return user != null; }
		}

		public static void Init(InitDelegate onInitComplete, HideUnityDelegate onHideUnity) {
			IsInitialized = true;
			FB.onHideUnity = onHideUnity;
			onInitComplete();
		}

		//! @brief Counts an app start
		public static void ActivateApp() {
			appActivations++;
		}

		//! @brief The sign-in shows over the game: the profile named by FACEBOOK_USER, else cancelled
		public static void LogInWithReadPermissions(IEnumerable<string> permissions, FacebookDelegate<ILoginResult> callback) {
			onHideUnity?.Invoke(false);
			string profile = Environment.GetEnvironmentVariable("FACEBOOK_USER");
			user = string.IsNullOrEmpty(profile) ? null : profile;
			onHideUnity?.Invoke(true);
			if (user == null) {
				callback(new Result { Cancelled = true });
				return;
			}
			callback(new Result { ResultDictionary = new Dictionary<string, object> { { "user_id", ProfileId() }, { "granted_permissions", string.Join(",", permissions) } } });
		}

		//! @brief Answers /me with the fields asked for, id and name, of the signed-in profile
		public static void API(string query, HttpMethod method, FacebookDelegate<IGraphResult> callback, IDictionary<string, string> formData) {
			if (user == null || query != "/me") {
				callback(new Result { Error = user == null ? "Not signed in" : "Unknown path " + query });
				return;
			}
			Dictionary<string, object> profile = new Dictionary<string, object>();
			string fields;
			foreach (string field in formData != null && formData.TryGetValue("fields", out fields) ? fields.Split(',') : new string[] { "id", "name" }) {
				if (field == "id") {
					profile["id"] = ProfileId();
				}
				else if (field == "name") {
					profile["name"] = user;
				}
			}
			callback(new Result { ResultDictionary = profile });
		}

		//! @brief A number that stays the same for a profile name
		private static string ProfileId() {
			uint hash = 2166136261;
			foreach (char c in user) {
				hash = (hash ^ c) * 16777619;
			}
			return hash.ToString();
		}
	}

	public static class Utilities {
		public static bool TryGetValue<T>(IDictionary<string, object> dictionary, string key, out T value) {
			object found;
			if (dictionary != null && dictionary.TryGetValue(key, out found) && found is T) {
				value = (T)found;
				return true;
			}
			value = default(T);
			return false;
		}
	}
}
