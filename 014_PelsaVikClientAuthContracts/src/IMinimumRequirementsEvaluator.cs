/*
 * Checks a user against requirements, reporting any failure message through the out parameter.
 */
namespace PelsaVik.Client.Auth.Contracts
{
  public interface IMinimumRequirementsEvaluator
  {
    bool MeetsRequirements(User user, out string? failureMessage);
  }
}
