// The product's own namespaces that the modules import and that hold no type of this assembly.
namespace Agilent.CalTest.M9430xLC.Utilities
{
}

namespace Agilent.CalTest.M9430xCalibration.RootClasses
{
}

namespace Agilent.CalTest.M9430xCalibration.Configurations
{
}
