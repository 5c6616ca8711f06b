/*
 * Unit tests for single parts of the example, without starting a scene. Two tests load a network
 * from a resource text file and check its computed output against sigmoid values worked out by
 * hand, in the default culture and in one that writes a decimal comma. One test adds dressing-room
 * entries per type, saves them, reloads them from preferences and clears them. The rest check that
 * an entity reads a PNG from disk and that a resize keeps the aspect ratio.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Tests run one after another, by the assembly attribute above, because they change process-wide
/// state: the APP_DATA_DIR variable and the static DressingRoom_Container lists.
/// </summary>
public class PartsTests
{
	[Fact]
	public void NeuralNetworkLoadsFromResourcesAndComputes()
	{
		NeuralNetwork network = new NeuralNetwork();
		network.Load("jesuslookalike_neuralnetwork");

		// A 4x4 input layer means Compute expects exactly 16 pixel values.
		Assert.Equal(4, network.m_initialLayerWidth);
		Assert.Equal(4, network.m_initialLayerHeight);
		// bias -4 and sixteen weights of 0.5: sigmoid(-4 + 16 * 0.5 * 0.5) = sigmoid(0)
		double[] pixels = new double[16];
		Array.Fill(pixels, 0.5);
		Assert.Equal(0.5, network.Compute(pixels), 5);
		// All-zero pixels leave only the bias, so the result is sigmoid(-4) = 1/(1+e^4), about
		// 0.018.
		Assert.Equal(1.0 / (1.0 + Math.Exp(4.0)), network.Compute(new double[16]), 5);
		// Fifteen values don't match the sixteen inputs, and the network is expected to answer
		// exactly 0 instead of throwing.
		Assert.Equal(0.0, network.Compute(new double[15]));

		// a device whose locale writes a decimal comma reads the same weights
		CultureInfo culture = CultureInfo.CurrentCulture;
		NeuralNetwork commaLocale = new NeuralNetwork();
		// The culture is swapped only around Load, and the finally block restores it even if Load
		// throws, so later tests keep the original culture.
		try
		{
			CultureInfo.CurrentCulture = new CultureInfo("de-DE");
			commaLocale.Load("jesuslookalike_neuralnetwork");
		}
		finally
		{
			CultureInfo.CurrentCulture = culture;
		}
		// Compute runs after the culture is restored, so a matching 0.5 shows that only the
		// parsing during Load was tested under the comma locale.
		Assert.Equal(0.5, commaLocale.Compute(pixels), 5);
	}

	[Fact]
	public void NeuralNetworkReadsItsLayersInOrder()
	{
		// a 2x1 input, a layer of two nodes, then one output node
		File.WriteAllText(Path.Combine(AppContext.BaseDirectory, "Resources", "two_layers_test.txt"), "2 1\n2\n0\n1\n0\n0\n0\n1\n1\n-1\n2\n2\n");
		NeuralNetwork network = new NeuralNetwork();
		network.Load("two_layers_test");

		Assert.Equal(new[] { 2, 1 }, new[] { ((NeuralNetwork_Layer)network.m_layers[0]).size, ((NeuralNetwork_Layer)network.m_layers[1]).size });
		// With inputs 1 and 3, the expected values read the text as two nodes with bias 0 and
		// weights (1,0) and (0,1), giving sums 1 and 3, then one output node with bias -1 and
		// weights 2 and 2.
		double hidden1 = 1 / (1 + Math.Exp(-1.0)), hidden2 = 1 / (1 + Math.Exp(-3.0));
		Assert.Equal(1 / (1 + Math.Exp(1 - 2 * hidden1 - 2 * hidden2)), network.Compute(new[] { 1.0, 3.0 }), 5);
	}

	[Fact]
	public void DressingRoomAddsSavesReloadsAndClears()
	{
		// Saves go to a fresh temporary directory, so no preferences from earlier runs are
		// reloaded.
		Environment.SetEnvironmentVariable("APP_DATA_DIR", Directory.CreateTempSubdirectory("dressing").FullName);
		// The index of each prefix and list is cast to DressingRoom_Container.Type, so both arrays
		// must follow the enum's order.
		string[] prefixes = { "hats_", "tops_", "belts_", "bottoms_", "bags_", "shoes_" };
		System.Collections.ArrayList[] lists = { DressingRoom_Container.Hats, DressingRoom_Container.Tops, DressingRoom_Container.Belts, DressingRoom_Container.Bottoms, DressingRoom_Container.Bags, DressingRoom_Container.Shoes };
		Action clear = () => { foreach (var list in lists) list.Clear(); };
		clear();

		for (int t = 0; t < prefixes.Length; t++)
		{
			DressingRoom_Container.AddNew(prefixes[t] + "a.png", (DressingRoom_Container.Type)t);
			DressingRoom_Container.AddNew(prefixes[t] + "b.png", (DressingRoom_Container.Type)t);
			// The second entry of a type is stored under its prefix followed by 0001.
			Assert.Equal(prefixes[t] + "b.png", PlayerPrefs.GetString(prefixes[t] + "0001", null));
			Assert.Equal(2, lists[t].Count);
		}
		// Removing the first hat before Save checks that Save writes the list as it is now, so
		// only hats_b.png comes back.
		DressingRoom_Container.Hats.RemoveAt(0);
		DressingRoom_Container.Save();

		clear();
		DressingRoom_Container.Initialize();
		Assert.Equal(new[] { "hats_b.png" }, DressingRoom_Container.Hats.Cast<DressingRoom_Container_Entity>().Select(e => e.filename));
		Assert.Equal(new[] { "shoes_a.png", "shoes_b.png" }, DressingRoom_Container.Shoes.Cast<DressingRoom_Container_Entity>().Select(e => e.filename));
		Assert.All(lists, list => Assert.NotEmpty(list));

		// After _ClearAll, Initialize finds nothing stored for any type.
		DressingRoom_Container._ClearAll();
		clear();
		DressingRoom_Container.Initialize();
		Assert.All(lists, list => Assert.Empty(list));
	}

	[Fact]
	public void DressingRoomEntityLoadsItsImage()
	{
		// A 3x5 image, every pixel opaque red, is written as a PNG to a temporary file.
		string file = Path.Combine(Directory.CreateTempSubdirectory("entity").FullName, "hat.png");
		Texture2D source = new Texture2D(3, 5);
		source.SetPixels(Enumerable.Repeat(new Color(1, 0, 0, 1), 15).ToArray());
		File.WriteAllBytes(file, source.EncodeToPNG());
		DressingRoom_Container_Entity entity = new DressingRoom_Container_Entity { filename = file };

		entity.LoadResouces();

		Assert.Equal(new[] { 3, 5 }, new[] { entity.image.width, entity.image.height });
		// Every pixel is the same, so a bilinear sample at the centre must be exactly red.
		Assert.Equal(new Color(1, 0, 0, 1), entity.image.GetPixelBilinear(0.5f, 0.5f));
	}

	[Fact]
	public void ResizeToMaxSizeKeepsAspectAndTruncates()
	{
		// 1000x500 into 200x200 is bound by width: a scale of 0.2 gives 200x100.
		Assert.Equal(new Vector2(200, 100), TextureResize.ResizeToMaxSize(new Vector2(200, 200), new Vector2(1000, 500)));
		// height bound: 300x900 into 200x200 gives 66.67x200, truncated to 66
		Assert.Equal(new Vector2(66, 200), TextureResize.ResizeToMaxSize(new Vector2(200, 200), new Vector2(300, 900)));
	}
}
