/*
 * Reads CSV text line by line. It calls onLine with each whole line and onColumn with each field
 * along with its row and column index, and sets process_end_flg once the reader is exhausted.
 * Fields are split on every comma, so quotes get no special handling.
 */
using UnityEngine;

using System.IO;

// C#向けCSVパーサーMonoBehaviour
public class CSVParser : MonoBehaviour
{
	public int					max_cols			;	// 最大列収容数(0以下なら無制限)
	public bool					process_end_flg	;	// parse完了フラグ
	
	public		Event_OnReadLine	onLine		;
	public		Event_OnReadColumn	onColumn	;
	
	public delegate	void	Event_OnReadColumn( int row_idx, int col_idx, string col );
	public delegate	void	Event_OnReadLine( int row_idx, string line );
	
	public void ParseFromTextAsset( string file_path, bool unload_res = true )
	{
		process_end_flg = false;
		
		TextAsset res = (TextAsset)Resources.Load( file_path, typeof(TextAsset) );
		ParseFromTextAsset( res, unload_res );
	}
	
	/// <summary>
	/// Unloads the TextAsset after parsing unless unload_res is false.
	/// </summary>
	public void ParseFromTextAsset( TextAsset csv_file, bool unload_res = true )
	{
		Parse( csv_file.text );
		if ( unload_res == true ) {
			Resources.UnloadAsset( csv_file );
		}
	}
	
	public void Parse( string csv_text )
	{
		StringReader sr = new StringReader( csv_text );
		Parse( sr );
	}
	
	public void Parse( TextReader r )
	{
		string s = null;
		int idx_row = 0;
		do {
			s = r.ReadLine();
			
			// 終端
			if ( s == null ) {
				break;
			}
			
			if ( onLine != null ) {
				onLine( idx_row, s );
			}
			
			int idx_col = 0;
			// An empty line gives one empty field, so onColumn still runs once for it.
			string[] cols = s.Split(',');
			foreach ( string col in cols )
			{
				// max_cols limits only the fields passed to onColumn; onLine has already received
				// the full line.
				if ( max_cols > 0 && idx_col >= max_cols )
				{
					break;
				}
				
				if ( onColumn != null ) {
					onColumn( idx_row, idx_col, col );
				}
				++idx_col;
			}
			
			 ++idx_row;
		} while ( s != null );	// 最終行に達したらnullが返る. 空行==""であることに注意
		
		process_end_flg = true;
		
		// Closes the reader that was passed in, so it cannot be read again afterwards.
		r.Close();
	}
	
	
}
