/*
 * Checks that starting a Preloader without a licence quits the application within three frames and
 * never leaves the Preloader scene.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

public class PreloaderTests : EngineTest
{
	[Fact]
	public void QuitsWithoutALicenceAndNeverLoadsTheGame()
	{
		new GameObject("Preloader").AddComponent<Preloader>();
		Frames(3);

		Assert.True(Application.isQuitting);
		Assert.Equal("Preloader", SceneManager.GetActiveScene().name);
	}
}
