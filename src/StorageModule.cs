using System;
using System.IO;
using System.Threading;
using UnityEngine;

/// <summary>
/// The save store of GameData: one text file under Application.persistentDataPath (see
/// StorageData for its lines). A load or save asked to run in the background runs on its own
/// thread; IsWorking stays true until every started load and save has finished. Two operations
/// never touch the file at once.
/// </summary>
public class StorageModule
{
	const string FileName = "SaveData.txt";

	static StorageModule instance;

	public static StorageModule Get
	{
		get { return instance; }
	}

	/// <summary>
	/// The data of the last finished load; empty data before any load and when no file exists.
	/// </summary>
	public StorageData StorageData { get; private set; }

	private int workingCount = 0;
	private readonly object fileLock = new object();

	public bool IsWorking
	{
		get { return Volatile.Read(ref workingCount) > 0; }
	}

	public StorageModule()
	{
		// The most recently constructed module becomes the instance.
		instance = this;
		StorageData = new StorageData();
	}

	public void LoadData(bool inBackground)
	{
		string path = GetPath();
		Run(() => {
			StorageData data = new StorageData();
			if (File.Exists(path)) {
				using (StreamReader reader = new StreamReader(path)) {
					data = StorageData.Read(reader);
				}
			}
			StorageData = data;
		}, inBackground);
	}

	public void SaveData(StorageData data, bool inBackground)
	{
		string path = GetPath();
		Run(() => {
			Directory.CreateDirectory(Path.GetDirectoryName(path));
			using (StreamWriter writer = new StreamWriter(path)) {
				data.Write(writer);
			}
		}, inBackground);
	}

	static string GetPath()
	{
		return Path.Combine(Application.persistentDataPath, FileName);
	}

	void Run(Action work, bool inBackground)
	{
		Interlocked.Increment(ref workingCount);
		ThreadStart job = () => {
			try {
				lock (fileLock) {
					work();
				}
			} catch (Exception e) {
				Debug.LogError("Storage: " + e);
			} finally {
				Interlocked.Decrement(ref workingCount);
			}
		};
		if (inBackground) {
			new Thread(job).Start();
		} else {
			job();
		}
	}
}
