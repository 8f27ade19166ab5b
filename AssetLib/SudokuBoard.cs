/*
 * Holds a sudoku puzzle's target minutes and 81 inline cell bytes.
 */
namespace AssetLib {
	
	public unsafe struct SudokuBoard {
		public byte TargetMinutes;
		
		public fixed byte Cells[81];
	}
}
