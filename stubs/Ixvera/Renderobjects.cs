// Stands in for the controller's render object enums (Ixvera.IFace.Renderobjects).
namespace Ixvera.IFace.Renderobjects
{
    public enum VerticalAlignment { TOP, CENTER, BOTTOM }

    public enum HorizontalAlignment { LEFT, CENTER, RIGHT }
}
