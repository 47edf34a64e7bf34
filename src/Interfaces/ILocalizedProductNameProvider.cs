/*
 * Supplies the product name as a string through a single method.
 */
namespace NorveVia.Pure.RestoreTool.Visuals.Interfaces;

public interface ILocalizedProductNameProvider
{
	string GetProductName();
}
