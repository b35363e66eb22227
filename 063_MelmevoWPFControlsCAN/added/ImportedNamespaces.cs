// The stacked frame/signal editors import this namespace of the data source library; no type of it is
// used here, so it is declared empty.
namespace Melmevo.DataSource.Input
{
}
