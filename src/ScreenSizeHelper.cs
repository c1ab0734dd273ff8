using System;
using UnityEngine;

public static class ScreenSizeHelper
{
	// A screen under 7 inches across counts as a phone's.
	private const double SMARTPHONE_MAX_DIAGONAL_INCHES = 7;

	public static bool isSmartphone()
	{
		double diagonalPixels = Math.Sqrt((double) Screen.width * Screen.width + (double) Screen.height * Screen.height);
		return diagonalPixels / Screen.dpi < SMARTPHONE_MAX_DIAGONAL_INCHES;
	}
}
