/*
 * Relational operators for a comparison: equality plus strict and inclusive orderings.
 */
namespace FTP.Shared {
	public enum Comparison {
		Equal,
		GreaterThan,
		GreaterThanOrEqual,
		LessThan,
		LessThanOrEqual
	}
}
