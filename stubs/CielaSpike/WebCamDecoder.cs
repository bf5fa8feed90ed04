// Replacement for CielaSpike's barcode scanner for Unity (CielaSpike.Unity.Barcode): reads the frames of a WebCamTexture and hands the decoding on to ZXing.Net.
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using ZXing;

namespace CielaSpike.Unity.Barcode
{
	// Named as ZXing names its formats.
	public enum BarcodeType
	{
		QR_CODE
	}

	public class DecodeOptions
	{
		public bool AutoRotate;

		public bool TryHarder;

		public bool TryInverted;

		public BarcodeType[] PossibleTypes;
	}

	public class DecodeResult
	{
		public bool Success { get; private set; }

		public string Text { get; private set; }

		public DecodeResult(bool success, string text)
		{
			Success = success;
			Text = text;
		}
	}

	// Once StartDecoding runs as a coroutine, each new picture of the camera is decoded and Result
	// tells what the latest one held, until StopDecoding.
	public class WebCamDecoder : MonoBehaviour
	{
		public DecodeOptions Options = new DecodeOptions();

		public DecodeResult Result { get; private set; } = new DecodeResult(false, null);

		private bool decoding;

		public IEnumerator StartDecoding(WebCamTexture texture)
		{
			BarcodeReaderGeneric reader = new BarcodeReaderGeneric();
			reader.AutoRotate = Options.AutoRotate;
			reader.Options.TryInverted = Options.TryInverted;
			reader.Options.TryHarder = Options.TryHarder;
			if (Options.PossibleTypes != null)
			{
				List<BarcodeFormat> formats = new List<BarcodeFormat>();
				foreach (BarcodeType type in Options.PossibleTypes)
				{
					formats.Add((BarcodeFormat)Enum.Parse(typeof(BarcodeFormat), type.ToString()));
				}
				reader.Options.PossibleFormats = formats;
			}
			decoding = true;
			while (decoding)
			{
				if (texture != null && texture.isPlaying && texture.didUpdateThisFrame)
				{
					Decode(reader, texture.GetPixels32(), texture.width, texture.height);
				}
				yield return null;
			}
		}

		public void StopDecoding()
		{
			decoding = false;
		}

		// The pixels come bottom row first, as the engine gives them; ZXing reads the top row first.
		private void Decode(BarcodeReaderGeneric reader, Color32[] pixels, int width, int height)
		{
			if (pixels == null || width <= 0 || height <= 0 || pixels.Length != width * height)
			{
				return;
			}
			byte[] rgba = new byte[pixels.Length * 4];
			for (int y = 0; y < height; y++)
			{
				int from = (height - 1 - y) * width;
				int to = y * width * 4;
				for (int x = 0; x < width; x++)
				{
					Color32 c = pixels[from + x];
					rgba[to++] = c.r;
					rgba[to++] = c.g;
					rgba[to++] = c.b;
					rgba[to++] = c.a;
				}
			}
			ZXing.Result found = reader.Decode(new RGBLuminanceSource(rgba, width, height, RGBLuminanceSource.BitmapFormat.RGBA32));
			Result = found == null ? new DecodeResult(false, null) : new DecodeResult(true, found.Text);
		}
	}
}
