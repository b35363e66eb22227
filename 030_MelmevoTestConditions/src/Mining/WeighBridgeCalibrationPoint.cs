namespace Melmevo.TestConditions.Mining
{
}
