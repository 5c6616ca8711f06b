using System;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class PartsTests
{
	[Fact]
	public void NeuralNetworkLoadsFromResourcesAndComputes()
	{
		NeuralNetwork network = new NeuralNetwork();
		network.Load("jesuslookalike_neuralnetwork");

		Assert.Equal(4, network.m_initialLayerWidth);
		Assert.Equal(4, network.m_initialLayerHeight);
		// bias -4 and sixteen weights of 0.5: sigmoid(-4 + 16 * 0.5 * 0.5) = sigmoid(0)
		double[] pixels = new double[16];
		Array.Fill(pixels, 0.5);
		Assert.Equal(0.5, network.Compute(pixels), 5);
		Assert.Equal(1.0 / (1.0 + Math.Exp(4.0)), network.Compute(new double[16]), 5);
		Assert.Equal(0.0, network.Compute(new double[15]));
	}

	[Fact]
	public void ResizeToMaxSizeKeepsAspectAndTruncates()
	{
		Assert.Equal(new Vector2(200, 100), TextureResize.ResizeToMaxSize(new Vector2(200, 200), new Vector2(1000, 500)));
		// height bound: 300x900 into 200x200 gives 66.67x200, truncated to 66
		Assert.Equal(new Vector2(66, 200), TextureResize.ResizeToMaxSize(new Vector2(200, 200), new Vector2(300, 900)));
	}
}
