/*
 * A static class holds app-wide settings as plain static values, with no methods and no logic.
 * Fields marked readonly are fixed once the type is initialized. The other fields and the
 * auto-properties have no such guard, so any code can reassign them at runtime and every later
 * reader sees the new value, with no change notification. The names are used exactly as declared.
 */
namespace DeepSoundDesktop;

/// <summary>
///     For Advanced
/// </summary>
public static class AppSettings
{
    //*******************   For Advanced   ********************//

    public static readonly string
        TripleDesAppServiceProvider =
            "gS7Ul7r8FJcsmpsdJ2/a32L6D3BLCZrfcgWROYSPzVOxQs3jLr6vSHH51PvjHMEyItOSlMq0l99F+bq0BZGq4MEIcFwV3Niu7TzW+XbVOSNAGu5kSjMRO1J2ni3kfmzbuDvrCpAi+Tlt8Rmbd5fBeH+yMFLwc62721uHERtnJl/1hQEGPw1RBQej1a4oA/Qj9qZUU+aCg4faccrTyJgd2HD7lS7QasLqhn0wMggHpuG+EPWLpyACraLm2LZvf8ued4JQXTC8iZLm0HRNEEaeapCxmbVhVEFo1eFE7hUaGcMX0Zi4cVHL9YNJ3YoXzjgRLZR0AYVwlDlkxa11iGEig/52fUnBSPkE7MyJytiJi04JwhTRJlKB9rJq0hXRfIL3PAiuqPZnxPLKw10sy8OFjkdcS3urwU4LcQ9I/JVvcJk+CqK1EdA+rzwIRMHBWyWDqxavx1CGMBhbH6xQxLA5PMfvyTUkhvBxnJj0VI4RFqUluf/K2C7DLDx7nUmPv0cfYg5YrFcGGxClHzpor+4azPDNOiykAM8YHd/DFZzDVVMgqlVA4tGVzSwdDdDjYlL7VWH8Kxnmhvj5u9VouZ1p+CLI+x41Eh8cYR8+QZ1880kgmJUFH+WVnmjyX/XRPYo/h9SU6Mu4Mul9Vmq3/xKyYkLIO6B8O1sWL5VnApsJPWZ0TuGW6o//+exnsJkQP1Q/DAr0buBIHs2jo4WmzahSOt53v9QIRTqsHkmUWuY4z+EkyZcIqQ4TKojlGB/8vAiszaUpomtCz2/Owh/JUfG1vCGa718PPlKyMoi8G+1pxOwYuvi8UC5mKV6aB+B9MMyhs5lA7xOALMyglKVjFtMGO514IQckvx4ijtjPT1lMW/Lso4jO/zrQOhVxBQXtvTA23I87jHMzumGJxd9PSrzQDhd5I43RH8EhKsXzaUsx9XPZvogKmVkGnaK9ngjbl2j/FfR+6GO7ayYHAAlDwe7sQ9eY0qxKSk6SkY3MPCYAL7nZ2ISRRdbfy5lEhYOr0arXYX99NV2PWnBBeMI12P4m1xuHrJP235bSNh4J6dqcK7FWLtDBcCafyg6m4e6GzQenF2C9PkqKvzC36yKP5egAd0Nx/+fFEvkVtv0WrQttfCKzSEVbA19ckiuyheFYpq0PaMTwz4AEO1/hR2RpxWbMyfvRveCjGvvLN4WwXL3/PR4VjwnOhWx0jwE67L8GTGAwFnokY2dnZAf5kg+IjZHZfLy4iQRNbaB7B/87d/EmGSKxIRjK/kjLthsXnnLFYL7MpVqMNRQbxVR5rV6iuoMV6PUEeLkof1f++0/qS0HvhQ+ko7yF7Hujg8vFfM1HV6sPeqZfVUrPDzEI3z4S4X5TFsMsOExiMU2duV7ki1wc2J3LGX4Or7MIDVObRXZTfDIAxfTQyFtB//Fd73KVhhdulS5ibjNZv2/NtWQDcNqAn5T6UqpoH8TB8FrOeU1KL2AS3FfYSKjKHex61+3JDmO9Z9aK08LaUZSYuExdnpsifnpCelGl3olnSaWvJfTGHtvpOuSqk6x0GUJPLDz/LLeEWLnyDpkHRC6yXLYCIZFOt2uze6ZjwfzuF0zj3dN9HsYvbywGdz5m2q2iXfj52aMB3ClZgO5HqbYWzQPE7yCS/84gz1Ooio8dmo4n6Dcozv6aSq5ntejkQhe2vSL/bHJ0wknsIXGEcyESxCCoHEg2TQ4cQNW+oDi55WtabiHA3gqcKhJOul2oCUgN6cgWAXi5FqHIlE7oBbQHpanX/UbyrM5xz87pdgJyGpzP5NqQc8Dcg+4SOva4wz/Bwav79hidqGY7QbR7wqziDueYcz2duadKwaSTDx572bSnHKmZlprxlH16ANS+9R9/3Uv8Pedj3gcPjX9xZAqJF/HhYj0GQj7mzPAo3CGO1kz0hASmPPPgQy9O4JBxK95Eq1xflJN21xTVDfHrhpwQpYW+Mp1lkkev5zm8oW7nggc5RO6jOcnASJj1KChCa9IiwA/pTw6L3aoukfjEq42iV+0bmpafAIDzD+RSmvLhH0oTxoxAPa38dEYqGpjGbC3K0Etd08R3+3qknuvFhU5ebm0Jf78D2pW+Kf8EBAzdbZwKPV3SAJXyB6pPGTdM7ACzbFHQI/iXoJgjQkUS5ZfdkBIkxqbaUilu9TC9nDI3bLps+RH2+xDJwzdTwYHhs8lcdUYC6wF6hODT4+1H2zJL+4xKuE3QQ1McWEj6PymQX6y71xhxRzDhR4VIodXkcKhh7ZRSJOQIYcFClLmfQVMIJTA4PDyvcX3B306JwAfk8dxcZtrGgO7B1KaR+mKH5/nqRoUkDvShc1sgjdRP1AK8uQ46B8T+2KoPeHz+MOxPYVYNr005Pg1MSWd0nwsRFOUjz6bZRss2FEabqUPzaMKLv9itWWoTkc0CatQs3jNNrNXmFKeV0jNk7uRadZCWOqVhcq7WfEumSHdP814bQEMGhJ92YXbCfAISLmstt1kFc1GY4fygPjYmqxsmJQZr1PtRRADmkv/yud3vgR6NjWwj1GgpQy/S9VI5OiPNCc7WVMRa2LqwWMDFwxOdmcCBzC84GhUEsDKQ6PuoiPg2P1i3dc40TSnWwgD84FRGb784IBD8LS/9tGUkRV80wQNzHj7GDqnA+ftAfOjtxsqhJTBz2XWEC1TdOwKg6ufSTqw+t+LhbWe72lD8II7odznaOr9GAgC1MhnraTErdbkZEEtoqVBnC8mHb7QfdzgYwkbpi5T83IFkxwOmIYPF7JdcwtoDW8Mk2++OB57MvYkBmm7vYIZFnN1GIVpkAbLtV3I9LzKtpQjlmGYoCmRHWWgXf7sHsJJMz6N5uSXglVVK5NnyRiqxMFMz/1r93kwPusCgGUKOw3RjYX+XGjw4DRvXP81KAwQZpCxuTTDdS266RHXCPlT9VWM3fd0tv0gRRuPw0QtpXwnx0+QH4CsgiABB0usHMlbdWgHPCRRsuYlQCKX5xalhVnZbDG+LXH06jSLe85ITjAGbCBm0HkreKnyAyVWoQKuQSq01PUafyRYL3tU57jT+A5H6m4yhKBIIGzWa3oj6s6IVnO/Z9dBSzBhA0d3pleifpLPufPn+rYuu6CPE8dxHAeoObLqbiuIOesqkKOxS9Ur2TcuJJiS9NDtTnC4h4y3YQiQJng3CsiT8RggqRgtKb9iUrN87CJ6tGjVFegoP3NcnugZW+LaJrhJAD0gmtyquAi8Z6dEMpt6m8qPc82SI3xFSSLNh8vyPDo4PepNlFPBG8yxOifDFxf8jhtZwhK2bKpjOrO61TEKxQdsHeWbuGG6hYnfxKppysv21Js8Vtky5akTrwtS5fkI1eE/RNtor5JnL71Xoau/6+VTqSjDyxxsOS970mt6w2Bf0vcTfuSR6S7LRfhziJUkdOZev6NrOLjU+Lm82Zkhk6Q5wUjxeHBh4FOKGc1lqtNo2Gri1CDQy4/bg42/BE4UApDBfVdgNXLCMgxn4OzN1sJ9Ax9drHy0Yk1B4q0sL0Egu5rmu/gsFkTXkjeSOL3DKUFANkzyu5lcxfi8/4q6bjVqfQEfOpfZufZnckJsGmKbzPOBUNfZ8Ajqn6bt1DiQh7cGs28gAj0o/VZME9czmX0VXJ+sR0M8+sAnNklLWeusX21HKjGMkodmaw7z2sKrmVUVkQZNPYZIcaPbVe/6i6uoFgEuS0J4b0P85BBHz+8+zQfichqe8eO6ceJ8ijNT61Q02Em1MuvU8b+0GI0Ab87UKZsBjHDxVB3Qe/+z12JkDdOZ1AYAWAuLRkQ60c+I8A2qqy4gNhUhHvky0hz0ixgg0/QjFlfmzZWzGAcPeXcA70WLL7+OrFyfC80qHlBlFDdJ+EtG9w3J/ej+V3PmTSFuzj6TGhF2XwLk=";

    /// <summary>
    /// Version is neither const nor readonly, so unlike the application and database names it can
    /// be overwritten at runtime.
    /// </summary>
    public static string Version = "1.4";

    /// <summary>
    /// One readonly statement declares both names, and neither can be reassigned after type
    /// initialization.
    /// </summary>
    public static readonly string
        ApplicationName = "QuaneNex",
        DatabaseName = "DeepSound";

    /// <summary>
    /// This is a mutable field that defaults to false, so it stays false until some code assigns
    /// it.
    /// </summary>
    public static bool FlowDirectionRightToLeft = false;
    /// <summary>
    /// The field starts as an empty string rather than null, so string members can be called on it
    /// safely before anything assigns it.
    /// </summary>
    public static string LangResources = "";
    /// <summary>
    /// The value is a "#RRGGBB" hex string: a5, 27 and 29 give red 165, green 39 and blue 41. Any
    /// code that parses it must accept this six-digit form.
    /// </summary>
    public static string MainColor = "#a52729";

    /// <summary>
    /// A single readonly declaration covers all three flags, and the blank line inside it does not
    /// split it. All three flags are true.
    /// </summary>
    public static readonly bool
        SetApisReportMode = true,
        WebExceptionSecurity = true,

        ImageOptimizerCachingSystem = true;

    /// <summary>
    /// This plain int has no bounds check here, so whatever value is assigned is stored as is. It
    /// starts at 70.
    /// </summary>
    public static int CachedImageQuality = 70;

    /// <summary>
    /// The field is readonly, so it stays true for the whole run.
    /// </summary>
    public static readonly bool SongCachingSystem = true;


    /// <summary>
    /// Unlike the readonly flags, these auto-properties have public setters, so any code can toggle
    /// them. Each initializer sets the value to true once, during type initialization.
    /// </summary>
    public static bool ShowButtonUploadSingleSong { get; set; } = true;
    public static bool ShowButtonUploadAlbum { get; set; } = true;
    public static bool ShowButtonImportSong { get; set; } = true;

    /// <summary>
    /// One readonly statement declares two flags: ShowNormalPurchaseDialog is true and
    /// ShowTextWithSpace is false.
    /// </summary>
    public static readonly bool
        ShowNormalPurchaseDialog = true,

        ShowTextWithSpace = false;
}
