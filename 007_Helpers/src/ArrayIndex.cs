using System;
namespace Helpers {
	/// <summary>
	/// Calculate a mathematical OFFSET for a 2D/3D Array of primitive types.
	/// This is needed to transform 2D/3D Data into a 1D Array, since the GPU can handle only 1D Arrays.
	/// </summary>
	public static class ArrayIndex {
		/// <summary>
		/// Get Array INDEX
		/// </summary>
		/// <param name="x">Position of array in x-Direction (from upper-left corner to lower-left corner to upper-right corner)</param>
		/// <param name="y">Position of array in y-Direction</param>
		/// <param name="xdim">size of array in x-Direction</param>
		public static long From2D(int x, int y, uint xdim) {
			// Row-major index. Example: x=2, y=1, xdim=4 gives 6. This is computed in int and can
			// overflow before it is widened to long.
			var res = y * (int)xdim + x;
			return res;
		}

		public static long From2DColumnByColumn(int x, int y, uint ydim) {
			// Column-major index. Example: x=2, y=1, ydim=3 gives 7.
			var res = x * (int)ydim + y;
			return res;
		}

		/// <summary>
		/// Ermittelt den Index aus einem spaltenweise in das 1D-SPS-Array geschriebenen 2D-Array
		/// unter der Berücksichtigung einer Rotation des Arrays
		/// 
		/// Die Ursprungslage ist oben links (siehe TwinCAT-Manual 8.4.2 2.2.2.22.21.4.8 --> Modulo)
		/// Die Rotation demonstriere ich an einem 4x3-Quadrat (xdim x ydim).
		/// 
		/// Userdefinierter  SPS-Layout           ==>       Rotation Angle        ==> SPS-Layout of xdim, ydim, x, y
		/// --------------------------------------------------------------------------------------------------------
		///                                        
		/// Rotation 0°                                             ==>                 0°
		/// 1   5   9																1   5   9
		/// 2   6   10																2   6   10
		/// 3   7   11																3   7   11
		///                                                                   
		/// Rotation 90° im Uhrzeigersinn (siehe oben)              ==>                 90°
		/// 1   5   9 																2	2	1
		/// 2   6   10																1   2   0
		/// 3   7   11																0   1   0
		///                                                                   
		/// Rotation 180° im Uhrzeigersinn                          ==>                 180°
		/// 1   5   9 																3	2	1
		/// 2   6   10																2   2   0
		/// 3   7   11																1   1   0
		///                                                                   
		/// Rotation -90° im Uhrzeigersinn (eine weitere +90)      ==>                 -90° = 270°
		/// 1   5   9 																0	3	1
		/// 2   6   10																2   2   0
		/// 3   7   11																2   1	0
		/// 
		/// 
		/// Mirror X/Y kann stattfinden. X ist einganngs die X-Richtung, Y die Y-Richtung. Der Ursprung liegt oben links
		/// 
		/// Angezeigte Werte =   SPS-Layout
		/// 21								21			21
		/// 22								22			22
		/// 23								23			23
		/// 31								31			31
		/// 32								32			32
		/// 33								33			33
		/// 41								41			41
		/// 42								42			42
		/// 43								43			43
		/// 51								51			51
		/// 52								52			52
		/// 53								53			53
		/// --------------------------------------------------------------------------------------------------------
		/// Mirror X																Mirror Y
		/// -----------------------------------------------------------------------------------------------------
		///   21   31   41   51	(2 Spiegelbares y)				   23   22   21	(3 Spiegelbares y)
		///   22   32   42   52  (2 Spiegelbares x)				      33   32   31 (3 Spiegelbares x)
		///                          43   33   23
		///                          53   43   33
		///                                53   43
		///                                     53
		/// 
		/// Mirror XY
		/// se oben X,Y
		///   23   33   43
		///   22   32   42
		///   21   31   41
		/// </summary>
		/// <param name="x">0-based x - Position</param>
		/// <param name="y">0-based y - Position</param>
		/// <param name="xdim">1-based x-size</param>
		/// <param name="ydim">1-based y-Size</param>
		/// <param name="rotationAngle90Step">x*90° schritte im Uhrzeigersinn. 180° -90 (=270 °) ...</param>
		/// <param name="bMirrorX">X-Achse wird gespiegelt</param>
		/// <param name="bMirrorY">Y-Achse wird gespiegelt</param>
		public static long From2DColumnByColumnWithRotation(int x, int y, uint xdim, uint ydim, double rotationAngle90Step, bool bMirrorX = false, bool bMirrorY = false) {
			// Without rotation, mirroring is applied to the original coordinates before the
			// column-major index is taken.
			if (rotationAngle90Step == 0) {
				if (bMirrorX) {
					x = (int)(xdim - 1) - x;
				}
				if (bMirrorY) {
					y = (int)(ydim - 1) - y;
				}
				var res = x * (int)ydim + y;
				return res;
			} else {
				int x2 = x, y2 = y;

				// Only exact multiples of 90 match a case, and C# % keeps the sign, so -90 and 270
				// have separate cases with the same mapping. -180 and -270 reach the default and
				// throw.
				var ra90 = rotationAngle90Step % 360.0;
				switch (ra90) {
					case -90:
						// Example for -90 or 270 with xdim=4, ydim=3: (x=0, y=0) becomes (2, 0).
						x2 = (int)(ydim - 1) - y;
						y2 = x;
						break;
					case 0:
						x2 = x;
						y2 = y;
						break;

					case 90:
						x2 = y;
						// Example for 90 with xdim=4, ydim=3: (x=0, y=0) becomes (0, 3).
						y2 = (int)(xdim - 1) - x;
						break;

					case 180:
						x2 = (int)(xdim - 1) - x;
						y2 = (int)(ydim - 1) - y;
						break;

					case 270:
						x2 = (int)(ydim - 1) - y;
						y2 = x;
						break;
					default: throw new ArgumentException("Nur 90°-Schritte sind erlaubt!");
				}
				// Mirroring is applied after rotation, against the rotated sizes.
				bool swapped = ra90 == 90 || ra90 == -90 || ra90 == 270;
				uint rxdim = swapped ? ydim : xdim;
				uint rydim = swapped ? xdim : ydim;
				if (bMirrorX) {
					x2 = (int)(rxdim - 1) - x2;
				}
				if (bMirrorY) {
					y2 = (int)(rydim - 1) - y2;
				}
				// The column stride is the column height of the rotated grid.
				var res = x2 * (int)rydim + y2;
				return res;
			}
		}
		/// <param name="x">0-based x - Position</param>
		/// <param name="y">0-based y - Position</param>
		/// <param name="z">0-based z - Position</param>
		/// <param name="xdim">1-based x-size</param>
		/// <param name="ydim">1-based y-Size</param>
		/// <param name="zdim">1-based z-Size</param>
		public static long From3D(int x, int y, int z, uint xdim, uint ydim, uint zdim) {
			// Index is z*(xdim*ydim) + y*xdim + x. Example: a 4x3 grid with x=1, y=2, z=1 gives
			// 12+8+1 = 21. zdim is not used.
			var res = (int)(ydim * xdim) * z + (int)xdim * y + x;
			return res;
		}

	}
}
