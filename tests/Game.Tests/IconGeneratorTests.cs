/*
 * Runs the IconGenerator scene in a fresh data folder for ten seconds. It checks that the unit
 * list holds a plain unit, a horse with a rider and an elephant with a rider. It then checks that
 * one 512 by 512 PNG is written per unit, named after that unit.
 */
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

public class IconGeneratorTests
{
	[Fact]
	public void iconGeneratorWritesOne512PngPerUnit()
	{
		string before = Directory.GetCurrentDirectory();
		string work = TestHost.newDataFolder();
		Directory.CreateDirectory(Path.Combine(work, "D:", "Desktop"));
		// The PNGs are looked for under the work folder, so the current directory is switched
		// there. The finally block puts it back even when an assertion fails.
		Directory.SetCurrentDirectory(work);
		try
		{
			var lines = TestHost.runIn(work, "IconGenerator", "wait 10");
			Assert.Contains("Finished Screenshots", lines);
			Unit[] units = GameObject.FindObjectOfType<IconGenerator>().units;
			Assert.Contains(units, u => u.GetComponent<Horse_AI>() == null && u.GetComponent<Elephant_AI>() == null);
			Assert.Contains(units, u => u.GetComponent<Horse_AI>() != null && u.GetComponent<Horse_AI>().rider != null);
			Assert.Contains(units, u => u.GetComponent<Elephant_AI>() != null && u.GetComponent<Elephant_AI>().rider != null);
			for (int i = 0; i < units.Length; i++)
			{
				Assert.Contains("Screenshot " + i + " finished", lines);
			}
			string[] files = Directory.GetFiles(Path.Combine(work, "D:", "Desktop")).Select(Path.GetFileName).OrderBy(f => f).ToArray();
			// Both lists are sorted, so this demands exactly one file per unit name and no extra
			// files.
			Assert.Equal(units.Select(u => u.name + ".png").OrderBy(f => f), files);
			foreach (string f in files)
			{
				byte[] png = File.ReadAllBytes(Path.Combine(work, "D:", "Desktop", f));
				Assert.Equal(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 }, png.Take(8));
				// Bytes 16–19 and 20–23 of a PNG are the big-endian width and height from its
				// header chunk, so 512 is read from the bytes 0, 0, 2, 0.
				Assert.Equal(512, (png[16] << 24) | (png[17] << 16) | (png[18] << 8) | png[19]);
				Assert.Equal(512, (png[20] << 24) | (png[21] << 16) | (png[22] << 8) | png[23]);
			}
		}
		finally
		{
			Directory.SetCurrentDirectory(before);
		}
	}
}
