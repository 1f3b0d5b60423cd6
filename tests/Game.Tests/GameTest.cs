using System;
using System.IO;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Each test starts on a clean engine stand-in with a save-data folder of its own.
public abstract class GameTest : IDisposable
{
	protected readonly string save_dir;

	protected GameTest() {
		Engine.Reset();
		// Engine state is static and shared between tests, hence the reset at both ends and no
		// parallel runs. Each test gets its own folder, so no save file carries over.
		save_dir = Path.Combine(Path.GetTempPath(), "game-tests-" + Guid.NewGuid().ToString("N"));
		Directory.CreateDirectory(save_dir);
		Application.persistentDataPath = save_dir;
	}

	public void Dispose() {
		Engine.Reset();
		Directory.Delete(save_dir, true);
	}
}
