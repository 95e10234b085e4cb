/*
 * Plugins namespace holding ECPNController, a class with no members.
 */
namespace Plugins {
	public class ECPNController {
	}
}
