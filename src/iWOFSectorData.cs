/*
 * One numbered sector holding a list of game items and giving its own string form.
 */
using System.Collections.Generic;

public interface iWOFSectorData {
	int number {get;}
	List<iGameItem> items{get;}
	
	string ToString();
}
