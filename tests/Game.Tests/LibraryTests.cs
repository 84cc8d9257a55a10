using System.IO;
using System.Linq;
using Coplanar;
using MiscUtil.IO;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

// The engine stand-in is one static world, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class LibraryTests
{
	[Fact]
	public void LineReaderGivesEveryLineOnEachEnumeration()
	{
		var reader = new LineReader(() => new StringReader("Ins1\n\n1:x|"));

		Assert.Equal(new[] { "Ins1", "", "1:x|" }, reader.ToArray());
		Assert.Equal(new[] { "Ins1", "", "1:x|" }, reader.ToArray());
	}

	class Counter
	{
	}

	[Fact]
	public void SingletonKeepsOneInstanceUntilSet()
	{
		var first = Singleton<Counter>.I;
		Assert.Same(first, Singleton<Counter>.I);

		var other = new Counter();
		Singleton<Counter>.I = other;
		Assert.Same(other, Singleton<Counter>.I);
	}

	class Found : SingletonMono<Found>
	{
	}

	class Made : SingletonMono<Made>
	{
	}

	[SingletonNoCreate]
	class NotMade : SingletonMono<NotMade>
	{
	}

	[Fact]
	public void SingletonMonoFindsOrMakesItsObject()
	{
		Found placed = null;
		Engine.RegisterScene("singletons", () => placed = new GameObject("placed").AddComponent<Found>());
		Engine.StartRun("singletons");

		Assert.Same(placed, Found.I);
		var made = Made.I;
		Assert.NotNull(made);
		Assert.Same(made, Object.FindObjectOfType(typeof(Made)));
		Assert.Null(NotMade.I);

		// A scene load destroys the placed object, and the new scene's one is found.
		SceneManager.LoadScene("singletons");
		Engine.RunFrame(new Vector3(), false);
		Assert.Same(placed, Found.I);
	}
}
