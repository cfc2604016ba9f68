using System;
using System.IO;
using System.Text;
using UnityEngine;

/// <summary>
/// Reads, writes and deletes the game's user files. A registered user-data platform with user data
/// available gets every request; otherwise the files are UTF-8 text under
/// Application.persistentDataPath. Results come back only through the callbacks, which may run at
/// once or on a later frame.
/// </summary>
public static class Filer {

	/// <summary>
	/// exists is false when there is no such file or it could not be read; the stream is then not
	/// to be read.
	/// </summary>
	public delegate void ReadCallback(bool exists, Stream stream);

	public delegate void WriteCallback(bool success);

	static IUserDataPlatform _platform;

	/// <summary>
	/// The last platform registered wins.
	/// </summary>
	public static void RegisterUserDataPlatform(IUserDataPlatform platform) {
		_platform = platform;
	}

	/// <summary>
	/// True when files can be kept on this device, so saves survive without a signed-in user.
	/// </summary>
	public static bool CanAccessLocalStorage() {
		string folder = Application.persistentDataPath;
		if (string.IsNullOrEmpty(folder)) {
			return false;
		}
		try {
			Directory.CreateDirectory(folder);
			return true;
		} catch (Exception) {
			return false;
		}
	}

	public static void Read(string filename, ReadCallback callback) {
		if (UsePlatform()) {
			_platform.ReadUserFile(filename, callback);
			return;
		}

		byte[] bytes = null;
		try {
			string path = LocalPath(filename);
			if (File.Exists(path)) {
				bytes = File.ReadAllBytes(path);
			}
		} catch (Exception e) {
			Debug.LogException(e);
			bytes = null;
		}

		if (bytes == null) {
			callback(false, Stream.Null);
		} else {
			callback(true, new MemoryStream(bytes, false));
		}
	}

	public static void Write(string filename, string content, WriteCallback callback) {
		// No byte order mark, so the file holds exactly the content.
		byte[] bytes = new UTF8Encoding(false).GetBytes(content ?? string.Empty);

		if (UsePlatform()) {
			_platform.WriteUserFile(filename, new MemoryStream(bytes), callback);
			return;
		}

		bool success;
		try {
			Directory.CreateDirectory(Application.persistentDataPath);
			File.WriteAllBytes(LocalPath(filename), bytes);
			success = true;
		} catch (Exception e) {
			Debug.LogException(e);
			success = false;
		}

		if (callback != null) {
			callback(success);
		}
	}

	/// <summary>
	/// Deleting a file that does not exist does nothing.
	/// </summary>
	public static void Delete(string filename) {
		if (UsePlatform()) {
			_platform.DeleteUserFile(filename);
			return;
		}

		try {
			string path = LocalPath(filename);
			if (File.Exists(path)) {
				File.Delete(path);
			}
		} catch (Exception e) {
			Debug.LogException(e);
		}
	}

	static bool UsePlatform() {
		return _platform != null && _platform.IsUserDataAvailable();
	}

	static string LocalPath(string filename) {
		return Path.Combine(Application.persistentDataPath, filename);
	}
}
