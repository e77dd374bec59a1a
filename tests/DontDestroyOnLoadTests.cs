using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

public class DontDestroyOnLoadTests : EngineTest
{
	[Fact]
	public void KeepsItsObjectAcrossASceneLoadAndRemovesItself()
	{
		GameObject kept = new GameObject("Kept", typeof(DontDestroyOnLoad));
		GameObject child = new GameObject("Child");
		child.transform.SetParent(kept.transform);
		GameObject dropped = new GameObject("Dropped");
		Frames(1);
		Assert.Null(kept.GetComponent<DontDestroyOnLoad>());

		SceneManager.LoadScene("MainMenu");
		Frames(1);

		Assert.Equal("MainMenu", SceneManager.GetActiveScene().name);
		Assert.True(kept);
		Assert.True(child);
		Assert.False(dropped);
	}
}
