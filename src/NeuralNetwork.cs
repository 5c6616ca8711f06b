using UnityEngine;
using System.Collections;


/// <summary>
/// Each node owns a bias followed by one weight per previous-layer node, so values has
/// size*(previous+1) entries.
/// </summary>
public class NeuralNetwork_Layer
{
	// number of nodes in next layer
	public int size;
		
	// big array of next layers node values. next layers nodes are filled in order. 
	// each node value takes previous layer node width amount of values and previous layers node height amounts of values for value total. each node has same size.
	public double[] values;

}

public class NeuralNetwork 
{
	public int m_initialLayerWidth = 0;
	public int m_initialLayerHeight = 0;
	public double[] m_layerNodeValues;
	public ArrayList m_layers = new ArrayList();

	// read neuralnetwork
	public void Load(string name)
	{
		int i = 0;
		int currentNodeCount;
		
		// read file
		TextAsset nnFile = Resources.Load(name) as TextAsset;
		string[] lines = nnFile.text.Split('\n');
		
		// read initial layer width and height
		string[] initialLayerSize = lines[0].Split();
		m_initialLayerWidth = int.Parse(initialLayerSize[0]);
		m_initialLayerHeight = int.Parse(initialLayerSize[1]);

		int previousNodeCount = m_initialLayerWidth * m_initialLayerHeight;
		i = 1;

		// read nodes
		while(i < lines.Length)
		{
			if(lines[i].Length > 0)
			{
				// create new layer / read node count of layer
				NeuralNetwork_Layer newLayer = new NeuralNetwork_Layer();
				currentNodeCount = int.Parse(lines[i]);
				if(currentNodeCount > 0)
				{
					// set up layer with current node count
					newLayer.size = currentNodeCount;
					// Example: 3 nodes after a 4x4 input need 3*(16+1) = 51 values.
					newLayer.values = new double[currentNodeCount * (previousNodeCount + 1)];

					// read nodes
					for(int j = 0; j < currentNodeCount * (previousNodeCount + 1); j++)
					{
						newLayer.values[j] = double.Parse(lines[j + i + 1], System.Globalization.CultureInfo.InvariantCulture);
					}
					// add new layer
					m_layers.Add(newLayer);

					// move line pointer to next layer
					i += currentNodeCount * (previousNodeCount + 1) + 1;

					previousNodeCount = currentNodeCount;
				}	
				else
				{
					break;
				}
			}
			else
				break;
		}
	}
	
	// compute
	public double Compute(double[] pixelArray)
	{
		// Input must hold exactly width*height values; otherwise 0 is returned.
		if(pixelArray.Length != m_initialLayerWidth * m_initialLayerHeight)
		{
			Debug.Log("NeuralNetwork::Compute error -> given array size missmatch with neuralnetwork expected values");
			return 0;		
		}
		
		// array where the layers temp node values are computed
		double[] layerValues = new double[1];	

		int previousNodeCount = m_initialLayerWidth * m_initialLayerHeight;

		// given pixel array is the initial input layer
		double[] tempLayerValues = pixelArray;

		// compute through all layers
		foreach(NeuralNetwork_Layer currentLayer in m_layers)
		{
			// create temp values for current layer
			layerValues = new double[currentLayer.values.Length];

			// Stride per node within the layer's values: its bias plus previous-layer weights.
			int valuesPerNode = previousNodeCount + 1;

			// go through this layers nodes
			for(int m = 0; m < currentLayer.size; m++)
				{
				// === default begin
				// add x0 value*1
				layerValues[m] = currentLayer.values[m * valuesPerNode];

				// add rest of different weightvalues
				for(int l = 0; l < previousNodeCount; l++)
					{
					layerValues[m] += tempLayerValues[l] * currentLayer.values[m * valuesPerNode + l + 1];
					}

				// use sigmoid function on total value of node
				layerValues[m] = _sigmoid(layerValues[m]);
				}
			
			// === default end
	
			// set current layer to be previous layer			
			tempLayerValues = layerValues;
			

			// set previous node count
			previousNodeCount = currentLayer.size;
		}

		Debug.Log(layerValues[0]);

		// Result is the first node of the last layer, in 0..1 after sigmoid.
		return layerValues[0];
		
	}
	
	// sigmoid function
	private double _sigmoid(double val)
	{
		// Evaluated in float precision; large magnitudes saturate to 0 or 1.
		return 1 / (1 + Mathf.Exp((float)-val));
	}
}
