using System.IO;
using UnityEngine;
using Xunit;

public class SaveExtensionsTests
{
	[Fact]
	public void EngineValuesReadBackAsWritten()
	{
		var curve = new AnimationCurve(new Keyframe(0f, 1f, 0f, 2f), new Keyframe(0.5f, 3f, 2f, -1f), new Keyframe(2f, -4f));
		var stream = new MemoryStream();
		var w = new BinaryWriter(stream);
		w.Write(new Vector2(1.5f, -2f));
		w.Write(new Vector3(3f, 4.25f, -5f));
		w.Write(curve);
		w.Write(7);

		stream.Position = 0;
		var r = new BinaryReader(stream);
		Assert.Equal(new Vector2(1.5f, -2f), r.ReadVector2());
		Assert.Equal(new Vector3(3f, 4.25f, -5f), r.ReadVector3());
		AnimationCurve read = r.ReadAnimationCurve();
		Assert.Equal(7, r.ReadInt32());
		Assert.Equal(stream.Length, stream.Position);

		Assert.Equal(curve.keys, read.keys);
		Assert.Equal(curve.Evaluate(0.3f), read.Evaluate(0.3f));
	}
}
