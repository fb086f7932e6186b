/*
 * The hash file's path is the cached package's path with its extension changed to .hash. Save
 * writes the directory's hash there, and IsEqual recomputes the hash and compares it.
 * VerifySigning opens the cached package, runs NuGet's integrity and trust checks, and turns any
 * failure into InvalidPackageSignature.
 */
using System.Security.Cryptography;
using System.Text;
using NuGet.Common;
using NuGet.Packaging;
using NuGet.Packaging.Signing;
using PelsaVik.ArcFMSolutionCenter.PluginManagement.Models;

namespace PelsaVik.ArcFMSolutionCenter.PluginManagement;

/// <summary>
/// The hash of an install directory (every file's relative path and content) is saved beside the
/// cached package it was extracted from, so a later start can tell whether the directory was
/// changed. A package must carry a NuGet signature that verifies before it is extracted.
/// </summary>
public class HashProvider : IHashProvider
{
    /// <summary>
    /// Root under which PluginPath places each package, so both the package and its .hash file
    /// derive from it.
    /// </summary>
    private readonly string _pluginCacheDirectory;

    public HashProvider(string pluginCacheDirectory)
    {
        _pluginCacheDirectory = pluginCacheDirectory;
    }

    public async Task<bool> IsEqual(string directory, PluginIdentity pluginIdentity)
    {
        var hashFile = HashFile(pluginIdentity);
        // A missing hash file or directory returns false, the same result as a mismatch.
        if (!File.Exists(hashFile) || !Directory.Exists(directory))
            return false;
        // Trim lets a stored hash with surrounding whitespace still match the freshly computed hex
        // string.
        return (await File.ReadAllTextAsync(hashFile).ConfigureAwait(false)).Trim() == ComputeHash(directory);
    }

    public Task Save(string directory, PluginIdentity pluginIdentity)
    {
        var hashFile = HashFile(pluginIdentity);
        // Creates the cache folder if needed, because WriteAllTextAsync does not create
        // directories.
        Directory.CreateDirectory(Path.GetDirectoryName(hashFile));
        return File.WriteAllTextAsync(hashFile, ComputeHash(directory));
    }

    /// <summary>
    /// Throws InvalidPackageSignature unless the package is signed, its content matches its
    /// signature and the signature itself is valid (revocation is checked offline only).
    /// </summary>
    public void VerifySigning(PluginIdentity pluginIdentity)
    {
        var packagePath = pluginIdentity.PluginPath(_pluginCacheDirectory);
        // Unsigned or illegally signed packages fail, while untrusted certificates, missing or
        // multiple timestamps and unknown revocation status are accepted.
        var settings = new SignedPackageVerifierSettings(
            allowUnsigned: false,
            allowIllegal: false,
            allowUntrusted: true,
            allowIgnoreTimestamp: true,
            allowMultipleTimestamps: true,
            allowNoTimestamp: true,
            allowUnknownRevocation: true,
            reportUnknownRevocation: false,
            verificationTarget: VerificationTarget.All,
            signaturePlacement: SignaturePlacement.Any,
            repositoryCountersignatureVerificationBehavior: SignatureVerificationBehavior.IfExistsAndIsNecessary,
            revocationMode: RevocationMode.Offline);
        var verifier = new PackageSignatureVerifier(new ISignatureVerificationProvider[]
        {
            new IntegrityVerificationProvider(),
            new SignatureTrustAndValidityVerificationProvider()
        });

        VerifySignaturesResult result;
        try
        {
            using var reader = new PackageArchiveReader(packagePath);
            // Blocks on the async verification, and the reader is disposed before the result is
            // inspected. A missing or unreadable package also ends in the catch and is reported
            // with its id and version.
            result = verifier.VerifySignaturesAsync(reader, settings, CancellationToken.None).GetAwaiter().GetResult();
        }
        catch (Exception e)
        {
            throw new InvalidPackageSignature($"{pluginIdentity.Id} {pluginIdentity.Version}: {e.Message}");
        }

        if (!result.IsValid)
        {
            // Only the error issues of each provider's result are joined with spaces; warnings are
            // left out.
            var issues = result.Results.SelectMany(r => r.GetErrorIssues()).Select(i => i.Message);
            throw new InvalidPackageSignature($"{pluginIdentity.Id} {pluginIdentity.Version}: {string.Join(" ", issues)}");
        }
    }

    /// <summary>
    /// For example, a path ending in .nupkg becomes the same path ending in .hash.
    /// </summary>
    private string HashFile(PluginIdentity pluginIdentity) =>
        Path.ChangeExtension(pluginIdentity.PluginPath(_pluginCacheDirectory), ".hash");

    private static string ComputeHash(string directory)
    {
        using var sha = SHA256.Create();
        // Sorting the paths ordinally makes the hash independent of the order in which the file
        // system lists files.
        foreach (var file in Directory.GetFiles(directory, "*", SearchOption.AllDirectories).OrderBy(f => f, StringComparer.Ordinal))
        {
            // The relative path uses forward slashes and ends in a newline, so the name is framed
            // apart from the bytes that follow it.
            var name = Encoding.UTF8.GetBytes(Path.GetRelativePath(directory, file).Replace('\\', '/') + "\n");
            sha.TransformBlock(name, 0, name.Length, null, 0);
            // Each file adds its own fixed 32-byte SHA-256 rather than its raw content, so each
            // entry is its name plus a fixed-length digest.
            var content = SHA256.HashData(File.ReadAllBytes(file));
            sha.TransformBlock(content, 0, content.Length, null, 0);
        }
        // Finishing with an empty block completes the hash; an empty directory still gives the
        // SHA-256 of no input, as 64 hex characters.
        sha.TransformFinalBlock(Array.Empty<byte>(), 0, 0);
        return Convert.ToHexString(sha.Hash);
    }
}
